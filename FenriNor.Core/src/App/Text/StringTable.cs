/*
 * Hands out strings through static accessors, each of which owns one slot of a shared array of
 * 2251 nullable strings and fills it the first time it is read. An accessor returns its slot when
 * that slot is set. When the slot is null, it calls LoadString with its slot number, an offset and
 * a length, and LoadString stores its result in that slot and returns it. LoadString stores
 * string.Empty whatever offset and length it is given, so a slot filled this way yields a non-null
 * empty string, and later reads only touch the array. The accessors share nothing but the array,
 * so they may be called in any order and fill their slots independently.
 */
namespace App.Text;

internal partial class StringTable
{
    /// <summary>
    /// One slot per entry; null means the entry is not loaded yet.
    /// </summary>
    private static readonly string?[] cache = new string?[2251];

    /// <summary>
    /// The packed string store these entries are read from is not part of this source, so every
    /// entry is cached and read as empty.
    /// </summary>
    private static string LoadString(int index, int offset, int length) {
      // The assignment expression evaluates to the value just stored, so this one statement both
      // fills slot index and hands the same string back to the accessor. Because string.Empty is
      // non-null, the accessor's ?? sees the slot as set on every later call. Two threads that
      // both find the slot null both run this and store the same string.Empty reference, so the
      // slot ends the same either way. An index outside 0 to 2250 throws IndexOutOfRangeException
      // before anything is stored.
      return cache[index] = string.Empty;
    }

    /// <summary>
    /// A null cache slot triggers a load, passing the same index as the slot read.
    /// </summary>
    public static string GetCachedString1731() {
      // Trace: on the first call cache[1731] is null, so LoadString(1731, 37229, 53) stores an
      // empty string in slot 1731 and returns it. On the second call the slot holds that string,
      // ?? returns it at once, and LoadString is not called.
      return cache[1731] ?? LoadString(1731, 37229, 53);
    }
    /// <summary>
    /// Entries sit back to back in the store: 37229 plus length 53 gives 37282, where the next
    /// entry starts.
    /// </summary>
    public static string GetCachedString1732() {
      // The length 9 places the following entry at 37282 + 9 = 37291, which is the offset
      // GetCachedString1733 passes. Changing one length without shifting every offset after it
      // would make neighbouring ranges overlap or leave a gap.
      return cache[1732] ?? LoadString(1732, 37282, 9);
    }

    /// <summary>
    /// Offset 37291 continues the chain from slot 1732, and with length 4 this entry spans 37291
    /// through 37294.
    /// </summary>
    public static string GetCachedString1733() {
      // The offset and length reach LoadString only while slot 1733 is still null, and LoadString
      // does not read either value, so the returned string does not depend on them.
      return cache[1733] ?? LoadString(1733, 37291, 4);
    }
    /// <summary>
    /// 37291 + 4 = 37295, so this entry begins right after the four units of slot 1733 and spans
    /// 37295 through 37301.
    /// </summary>
    public static string GetCachedString1734() {
      // The slot read and the index passed to LoadString are both 1734. If they differed, slot
      // 1734 would stay null, every call would run the load again, and a different slot would be
      // filled instead.
      return cache[1734] ?? LoadString(1734, 37295, 7);
    }

    /// <summary>
    /// Starts at 37295 + 7 = 37302. Its length of 52 is the second largest of the six positioned
    /// entries, after the 53 of slot 1731.
    /// </summary>
    public static string GetCachedString1735() {
      // Reading the slot first means that once slot 1735 holds its string, a repeat call costs one
      // array read and one null test.
      return cache[1735] ?? LoadString(1735, 37302, 52);
    }
    /// <summary>
    /// This is the last entry that carries a position: it starts at 37302 + 52 = 37354 and, with
    /// length 18, ends at 37371, so a following positioned entry would start at 37372.
    /// </summary>
    public static string GetCachedString1736() {
      // The accessors after this one no longer pass a position; they hand LoadString offset 0 and
      // length 0.
      return cache[1736] ?? LoadString(1736, 37354, 18);
    }

    /// <summary>
    /// The @ prefix lets the C# keyword is serve as a method name, so callers must write
    /// StringTable.@is(). Slot 1737 is the first slot loaded with offset 0 and length 0.
    /// </summary>
    public static string @is() {
      // From this accessor on, the slot number rises by one per accessor up to 2250, and each
      // passes offset 0 and length 0. Since LoadString returns string.Empty either way, these
      // accessors give the same result as the positioned ones.
      return cache[1737] ?? LoadString(1737, 0, 0);
    }
    public static string BH() {
      return cache[1738] ?? LoadString(1738, 0, 0);
    }
    public static string Bj() {
      return cache[1739] ?? LoadString(1739, 0, 0);
    }
    /// <summary>
    /// Slot 1740 is 1737 + 3, the fourth zero-position accessor. Because the numbering is
    /// consecutive, the highest slot used, 2250, sits exactly one below the array length of 2251.
    /// </summary>
    public static string Bytes() {
      return cache[1740] ?? LoadString(1740, 0, 0);
    }
    public static string Cb() {
      return cache[1741] ?? LoadString(1741, 0, 0);
    }
    public static string Cf() {
      return cache[1742] ?? LoadString(1742, 0, 0);
    }
    public static string Channel() {
      return cache[1743] ?? LoadString(1743, 0, 0);
    }
    /// <summary>
    /// Once loaded, the result is an empty string, never null, so string.IsNullOrEmpty on it
    /// returns true and its Length is 0.
    /// </summary>
    public static string CheckDesktop() {
      return cache[1744] ?? LoadString(1744, 0, 0);
    }
    /// <summary>
    /// Joining a directory with this value adds nothing: Path.Combine(dir, DescriptorFileName())
    /// returns dir unchanged, because the slot holds an empty string.
    /// </summary>
    public static string DescriptorFileName() {
      return cache[1745] ?? LoadString(1745, 0, 0);
    }
    public static string DesktopChannel() {
      return cache[1746] ?? LoadString(1746, 0, 0);
    }
    public static string DesktopExecutableName() {
      return cache[1747] ?? LoadString(1747, 0, 0);
    }
    public static string DesktopProduct() {
      return cache[1748] ?? LoadString(1748, 0, 0);
    }
    public static string DesktopUpdate() {
      return cache[1749] ?? LoadString(1749, 0, 0);
    }
    /// <summary>
    /// Concatenating with this value leaves the other operand as it was; for example "a" +
    /// DoubleSlash() + "b" gives "ab".
    /// </summary>
    public static string DoubleSlash() {
      return cache[1750] ?? LoadString(1750, 0, 0);
    }
    /// <summary>
    /// An empty path segment from this accessor behaves like DescriptorFileName under Path.Combine:
    /// the other argument comes back unchanged.
    /// </summary>
    public static string DownloadPath() {
      return cache[1751] ?? LoadString(1751, 0, 0);
    }
    public static string EI() {
      return cache[1752] ?? LoadString(1752, 0, 0);
    }
    public static string EK() {
      return cache[1753] ?? LoadString(1753, 0, 0);
    }
    public static string EL() {
      // Renaming this method leaves slot 1754 untouched. Only the number, which appears twice in
      // the body, ties the accessor to its slot, and both occurrences must change together.
      return cache[1754] ?? LoadString(1754, 0, 0);
    }
    public static string EM() {
      return cache[1755] ?? LoadString(1755, 0, 0);
    }
    public static string EN() {
      return cache[1756] ?? LoadString(1756, 0, 0);
    }
    public static string EO() {
      return cache[1757] ?? LoadString(1757, 0, 0);
    }
    public static string EP() {
      return cache[1758] ?? LoadString(1758, 0, 0);
    }
    public static string EQ() {
      return cache[1759] ?? LoadString(1759, 0, 0);
    }
    public static string ER() {
      return cache[1760] ?? LoadString(1760, 0, 0);
    }
    public static string ES() {
      return cache[1761] ?? LoadString(1761, 0, 0);
    }
    /// <summary>
    /// Each call that finds slot 1762 set returns the same string reference, so two calls compare
    /// equal both by value and by reference.
    /// </summary>
    public static string ET() {
      return cache[1762] ?? LoadString(1762, 0, 0);
    }
    public static string EU() {
      return cache[1763] ?? LoadString(1763, 0, 0);
    }
    public static string EV() {
      return cache[1764] ?? LoadString(1764, 0, 0);
    }
    public static string EW() {
      return cache[1765] ?? LoadString(1765, 0, 0);
    }
    public static string EX() {
      return cache[1766] ?? LoadString(1766, 0, 0);
    }
    public static string EY() {
      return cache[1767] ?? LoadString(1767, 0, 0);
    }
    public static string EZ() {
      return cache[1768] ?? LoadString(1768, 0, 0);
    }
    public static string Ek() {
      return cache[1769] ?? LoadString(1769, 0, 0);
    }
    public static string El() {
      return cache[1770] ?? LoadString(1770, 0, 0);
    }
    public static string Em() {
      return cache[1771] ?? LoadString(1771, 0, 0);
    }
    /// <summary>
    /// This accessor reads slot 1772 and is unrelated to string.Empty. LoadString writes
    /// string.Empty through the keyword alias for System.String, so that call never resolves to
    /// this method.
    /// </summary>
    public static string Empty() {
      return cache[1772] ?? LoadString(1772, 0, 0);
    }
    public static string En() {
      return cache[1773] ?? LoadString(1773, 0, 0);
    }
    public static string Eo() {
      return cache[1774] ?? LoadString(1774, 0, 0);
    }
    public static string Ep() {
      return cache[1775] ?? LoadString(1775, 0, 0);
    }
    public static string Eq() {
      return cache[1776] ?? LoadString(1776, 0, 0);
    }
    public static string Er() {
      return cache[1777] ?? LoadString(1777, 0, 0);
    }
    /// <summary>
    /// string.Empty is a single static field, so the string stored here is the very instance stored
    /// in every other slot filled by LoadString; object.ReferenceEquals between Es() and any such
    /// accessor returns true.
    /// </summary>
    public static string Es() {
      return cache[1778] ?? LoadString(1778, 0, 0);
    }
    public static string Et() {
      return cache[1779] ?? LoadString(1779, 0, 0);
    }
    public static string Eu() {
      return cache[1780] ?? LoadString(1780, 0, 0);
    }
    public static string Ev() {
      return cache[1781] ?? LoadString(1781, 0, 0);
    }
    public static string Ew() {
      return cache[1782] ?? LoadString(1782, 0, 0);
    }
    public static string Ex() {
      return cache[1783] ?? LoadString(1783, 0, 0);
    }
    public static string Ey() {
      return cache[1784] ?? LoadString(1784, 0, 0);
    }
    public static string Ez() {
      return cache[1785] ?? LoadString(1785, 0, 0);
    }
    /// <summary>
    /// Slot 1786 belongs to this accessor alone; no other method shown reads or writes index 1786.
    /// </summary>
    public static string FD() {
      return cache[1786] ?? LoadString(1786, 0, 0);
    }
    public static string FR() {
      return cache[1787] ?? LoadString(1787, 0, 0);
    }
    public static string FU() {
      return cache[1788] ?? LoadString(1788, 0, 0);
    }
    public static string FY() {
      return cache[1789] ?? LoadString(1789, 0, 0);
    }
    public static string FZ() {
      return cache[1790] ?? LoadString(1790, 0, 0);
    }
    public static string Fm() {
      return cache[1791] ?? LoadString(1791, 0, 0);
    }
    public static string Fn() {
      return cache[1792] ?? LoadString(1792, 0, 0);
    }
    public static string Fp() {
      return cache[1793] ?? LoadString(1793, 0, 0);
    }
    public static string Ft() {
      return cache[1794] ?? LoadString(1794, 0, 0);
    }
    public static string Fz() {
      return cache[1795] ?? LoadString(1795, 0, 0);
    }
    public static string GR() {
      return cache[1796] ?? LoadString(1796, 0, 0);
    }
    public static string GS() {
      return cache[1797] ?? LoadString(1797, 0, 0);
    }
    public static string GT() {
      return cache[1798] ?? LoadString(1798, 0, 0);
    }
    public static string GU() {
      return cache[1799] ?? LoadString(1799, 0, 0);
    }
    public static string GV() {
      return cache[1800] ?? LoadString(1800, 0, 0);
    }
    public static string GW() {
      return cache[1801] ?? LoadString(1801, 0, 0);
    }
    public static string GX() {
      return cache[1802] ?? LoadString(1802, 0, 0);
    }
    public static string GY() {
      return cache[1803] ?? LoadString(1803, 0, 0);
    }
    /// <summary>
    /// The first call here pays for one LoadString call and one array store; every later call is
    /// just an array read plus the ?? test on slot 1804.
    /// </summary>
    public static string GZ() {
      return cache[1804] ?? LoadString(1804, 0, 0);
    }
    public static string Gr() {
      return cache[1805] ?? LoadString(1805, 0, 0);
    }
    public static string Gs() {
      return cache[1806] ?? LoadString(1806, 0, 0);
    }
    public static string Gt() {
      return cache[1807] ?? LoadString(1807, 0, 0);
    }
    public static string Gu() {
      return cache[1808] ?? LoadString(1808, 0, 0);
    }
    public static string Gv() {
      return cache[1809] ?? LoadString(1809, 0, 0);
    }
    public static string Gw() {
      return cache[1810] ?? LoadString(1810, 0, 0);
    }
    public static string Gx() {
      return cache[1811] ?? LoadString(1811, 0, 0);
    }
    public static string Gy() {
      return cache[1812] ?? LoadString(1812, 0, 0);
    }
    public static string Gz() {
      return cache[1813] ?? LoadString(1813, 0, 0);
    }
    public static string HA() {
      return cache[1814] ?? LoadString(1814, 0, 0);
    }
    public static string HB() {
      return cache[1815] ?? LoadString(1815, 0, 0);
    }
    public static string HC() {
      return cache[1816] ?? LoadString(1816, 0, 0);
    }
    public static string HD() {
      return cache[1817] ?? LoadString(1817, 0, 0);
    }
    /// <summary>
    /// Because the array is static, slot 1818 keeps its string for the lifetime of the process once
    /// filled; nothing shown clears or resets a slot.
    /// </summary>
    public static string HE() {
      return cache[1818] ?? LoadString(1818, 0, 0);
    }
    public static string HF() {
      return cache[1819] ?? LoadString(1819, 0, 0);
    }
    public static string HG() {
      return cache[1820] ?? LoadString(1820, 0, 0);
    }
    public static string HH() {
      return cache[1821] ?? LoadString(1821, 0, 0);
    }
    public static string HI() {
      return cache[1822] ?? LoadString(1822, 0, 0);
    }
    public static string HJ() {
      return cache[1823] ?? LoadString(1823, 0, 0);
    }
    public static string HO() {
      return cache[1824] ?? LoadString(1824, 0, 0);
    }
    public static string HP() {
      return cache[1825] ?? LoadString(1825, 0, 0);
    }
    public static string HQ() {
      return cache[1826] ?? LoadString(1826, 0, 0);
    }
    public static string HR() {
      return cache[1827] ?? LoadString(1827, 0, 0);
    }
    public static string HS() {
      return cache[1828] ?? LoadString(1828, 0, 0);
    }
    public static string HU() {
      return cache[1829] ?? LoadString(1829, 0, 0);
    }
    public static string HW() {
      return cache[1830] ?? LoadString(1830, 0, 0);
    }
    public static string HX() {
      return cache[1831] ?? LoadString(1831, 0, 0);
    }
    public static string HZ() {
      return cache[1832] ?? LoadString(1832, 0, 0);
    }
    public static string Ha() {
      return cache[1833] ?? LoadString(1833, 0, 0);
    }
    /// <summary>
    /// Joining with this value as the separator, as in string.Join(HashSeparator(), parts), places
    /// the parts directly next to each other, since the loaded separator is empty.
    /// </summary>
    public static string HashSeparator() {
      return cache[1834] ?? LoadString(1834, 0, 0);
    }
    public static string Hb() {
      return cache[1835] ?? LoadString(1835, 0, 0);
    }
    public static string Hc() {
      return cache[1836] ?? LoadString(1836, 0, 0);
    }
    public static string Hd() {
      return cache[1837] ?? LoadString(1837, 0, 0);
    }
    public static string He() {
      return cache[1838] ?? LoadString(1838, 0, 0);
    }
    public static string Hf() {
      return cache[1839] ?? LoadString(1839, 0, 0);
    }
    public static string Hg() {
      return cache[1840] ?? LoadString(1840, 0, 0);
    }
    public static string Hh() {
      return cache[1841] ?? LoadString(1841, 0, 0);
    }
    public static string Hi() {
      return cache[1842] ?? LoadString(1842, 0, 0);
    }
    public static string Hj() {
      return cache[1843] ?? LoadString(1843, 0, 0);
    }
    public static string Ho() {
      return cache[1844] ?? LoadString(1844, 0, 0);
    }
    public static string Hq() {
      return cache[1845] ?? LoadString(1845, 0, 0);
    }
    public static string Hr() {
      return cache[1846] ?? LoadString(1846, 0, 0);
    }
    public static string Hs() {
      return cache[1847] ?? LoadString(1847, 0, 0);
    }
    /// <summary>
    /// Prefixing with this value changes nothing: HttpsScheme() + host equals host, because slot
    /// 1848 holds an empty string.
    /// </summary>
    public static string HttpsScheme() {
      return cache[1848] ?? LoadString(1848, 0, 0);
    }
    public static string Hu() {
      return cache[1849] ?? LoadString(1849, 0, 0);
    }
    public static string Hv() {
      return cache[1850] ?? LoadString(1850, 0, 0);
    }
    public static string Hx() {
      return cache[1851] ?? LoadString(1851, 0, 0);
    }
    public static string Hy() {
      return cache[1852] ?? LoadString(1852, 0, 0);
    }
    public static string Hz() {
      return cache[1853] ?? LoadString(1853, 0, 0);
    }
    public static string IA() {
      return cache[1854] ?? LoadString(1854, 0, 0);
    }
    public static string IS() {
      return cache[1855] ?? LoadString(1855, 0, 0);
    }
    public static string Ik() {
      return cache[1856] ?? LoadString(1856, 0, 0);
    }
    public static string Il() {
      return cache[1857] ?? LoadString(1857, 0, 0);
    }
    /// <summary>
    /// The readonly modifier on the array fixes only which array the field refers to; its elements
    /// stay writable, which is how LoadString fills slot 1858 here.
    /// </summary>
    public static string In() {
      return cache[1858] ?? LoadString(1858, 0, 0);
    }
    public static string Iz() {
      return cache[1859] ?? LoadString(1859, 0, 0);
    }
    public static string KA() {
      return cache[1860] ?? LoadString(1860, 0, 0);
    }
    public static string KB() {
      return cache[1861] ?? LoadString(1861, 0, 0);
    }
    public static string KC() {
      return cache[1862] ?? LoadString(1862, 0, 0);
    }
    public static string KF() {
      return cache[1863] ?? LoadString(1863, 0, 0);
    }
    public static string KG() {
      return cache[1864] ?? LoadString(1864, 0, 0);
    }
    public static string KH() {
      return cache[1865] ?? LoadString(1865, 0, 0);
    }
    public static string KI() {
      return cache[1866] ?? LoadString(1866, 0, 0);
    }
    public static string KJ() {
      return cache[1867] ?? LoadString(1867, 0, 0);
    }
    public static string KK() {
      return cache[1868] ?? LoadString(1868, 0, 0);
    }
    public static string KL() {
      return cache[1869] ?? LoadString(1869, 0, 0);
    }
    /// <summary>
    /// Concatenating any number of these zero-position accessors, for example KM() + KN() + KO(),
    /// yields an empty string of Length 0.
    /// </summary>
    public static string KM() {
      return cache[1870] ?? LoadString(1870, 0, 0);
    }
    public static string KN() {
      return cache[1871] ?? LoadString(1871, 0, 0);
    }
    public static string KO() {
      return cache[1872] ?? LoadString(1872, 0, 0);
    }
    public static string KP() {
      return cache[1873] ?? LoadString(1873, 0, 0);
    }
    public static string KQ() {
      return cache[1874] ?? LoadString(1874, 0, 0);
    }
    public static string KR() {
      return cache[1875] ?? LoadString(1875, 0, 0);
    }
    public static string KS() {
      return cache[1876] ?? LoadString(1876, 0, 0);
    }
    public static string KT() {
      return cache[1877] ?? LoadString(1877, 0, 0);
    }
    public static string KU() {
      return cache[1878] ?? LoadString(1878, 0, 0);
    }
    public static string KV() {
      return cache[1879] ?? LoadString(1879, 0, 0);
    }
    public static string KW() {
      return cache[1880] ?? LoadString(1880, 0, 0);
    }
    public static string KX() {
      return cache[1881] ?? LoadString(1881, 0, 0);
    }
    public static string KY() {
      return cache[1882] ?? LoadString(1882, 0, 0);
    }
    public static string KZ() {
      return cache[1883] ?? LoadString(1883, 0, 0);
    }
    public static string Ka() {
      return cache[1884] ?? LoadString(1884, 0, 0);
    }
    public static string Kb() {
      return cache[1885] ?? LoadString(1885, 0, 0);
    }
    public static string Ke() {
      return cache[1886] ?? LoadString(1886, 0, 0);
    }
    public static string Kf() {
      return cache[1887] ?? LoadString(1887, 0, 0);
    }
    /// <summary>
    /// string.Compare between this result and that of any other accessor filled by LoadString
    /// returns 0, since both are the empty string.
    /// </summary>
    public static string Kg() {
      return cache[1888] ?? LoadString(1888, 0, 0);
    }
    public static string Kh() {
      return cache[1889] ?? LoadString(1889, 0, 0);
    }
    public static string Ki() {
      return cache[1890] ?? LoadString(1890, 0, 0);
    }
    public static string Kj() {
      return cache[1891] ?? LoadString(1891, 0, 0);
    }
    public static string Kk() {
      return cache[1892] ?? LoadString(1892, 0, 0);
    }
    public static string Kl() {
      return cache[1893] ?? LoadString(1893, 0, 0);
    }
    public static string Km() {
      return cache[1894] ?? LoadString(1894, 0, 0);
    }
    public static string Kn() {
      return cache[1895] ?? LoadString(1895, 0, 0);
    }
    public static string Ko() {
      return cache[1896] ?? LoadString(1896, 0, 0);
    }
    public static string Kp() {
      return cache[1897] ?? LoadString(1897, 0, 0);
    }
    public static string Kq() {
      return cache[1898] ?? LoadString(1898, 0, 0);
    }
    public static string Kr() {
      return cache[1899] ?? LoadString(1899, 0, 0);
    }
    public static string Ks() {
      return cache[1900] ?? LoadString(1900, 0, 0);
    }
    public static string Kt() {
      return cache[1901] ?? LoadString(1901, 0, 0);
    }
    public static string Ku() {
      return cache[1902] ?? LoadString(1902, 0, 0);
    }
    public static string Kv() {
      return cache[1903] ?? LoadString(1903, 0, 0);
    }
    public static string Kw() {
      return cache[1904] ?? LoadString(1904, 0, 0);
    }
    public static string Kx() {
      return cache[1905] ?? LoadString(1905, 0, 0);
    }
    public static string Ky() {
      return cache[1906] ?? LoadString(1906, 0, 0);
    }
    public static string Kz() {
      return cache[1907] ?? LoadString(1907, 0, 0);
    }
    /// <summary>
    /// Slot 1908 is reached only through this accessor, so whether LA() has been called decides
    /// whether that slot is null or filled.
    /// </summary>
    public static string LA() {
      return cache[1908] ?? LoadString(1908, 0, 0);
    }
    public static string LB() {
      return cache[1909] ?? LoadString(1909, 0, 0);
    }
    public static string LC() {
      return cache[1910] ?? LoadString(1910, 0, 0);
    }
    public static string LD() {
      return cache[1911] ?? LoadString(1911, 0, 0);
    }
    public static string LE() {
      return cache[1912] ?? LoadString(1912, 0, 0);
    }
    public static string LF() {
      return cache[1913] ?? LoadString(1913, 0, 0);
    }
    public static string LG() {
      return cache[1914] ?? LoadString(1914, 0, 0);
    }
    public static string LH() {
      return cache[1915] ?? LoadString(1915, 0, 0);
    }
    public static string LI() {
      return cache[1916] ?? LoadString(1916, 0, 0);
    }
    public static string LJ() {
      return cache[1917] ?? LoadString(1917, 0, 0);
    }
    public static string LK() {
      return cache[1918] ?? LoadString(1918, 0, 0);
    }
    public static string LL() {
      return cache[1919] ?? LoadString(1919, 0, 0);
    }
    public static string LM() {
      return cache[1920] ?? LoadString(1920, 0, 0);
    }
    public static string LN() {
      return cache[1921] ?? LoadString(1921, 0, 0);
    }
    public static string LO() {
      return cache[1922] ?? LoadString(1922, 0, 0);
    }
    public static string LP() {
      return cache[1923] ?? LoadString(1923, 0, 0);
    }
    public static string LQ() {
      return cache[1924] ?? LoadString(1924, 0, 0);
    }
    public static string LR() {
      return cache[1925] ?? LoadString(1925, 0, 0);
    }
    public static string LS() {
      return cache[1926] ?? LoadString(1926, 0, 0);
    }
    public static string LT() {
      return cache[1927] ?? LoadString(1927, 0, 0);
    }
    /// <summary>
    /// No lock guards slot 1928. Concurrent first calls may each run LoadString, and both store
    /// string.Empty, so callers see the same value either way.
    /// </summary>
    public static string LU() {
      return cache[1928] ?? LoadString(1928, 0, 0);
    }
    public static string LV() {
      return cache[1929] ?? LoadString(1929, 0, 0);
    }
    public static string LW() {
      return cache[1930] ?? LoadString(1930, 0, 0);
    }
    public static string LX() {
      return cache[1931] ?? LoadString(1931, 0, 0);
    }
    public static string LY() {
      return cache[1932] ?? LoadString(1932, 0, 0);
    }
    public static string LZ() {
      return cache[1933] ?? LoadString(1933, 0, 0);
    }
    public static string La() {
      return cache[1934] ?? LoadString(1934, 0, 0);
    }
    public static string Lb() {
      return cache[1935] ?? LoadString(1935, 0, 0);
    }
    public static string Lc() {
      return cache[1936] ?? LoadString(1936, 0, 0);
    }
    public static string Ld() {
      return cache[1937] ?? LoadString(1937, 0, 0);
    }
    public static string Le() {
      return cache[1938] ?? LoadString(1938, 0, 0);
    }
    public static string Lf() {
      return cache[1939] ?? LoadString(1939, 0, 0);
    }
    public static string Lg() {
      return cache[1940] ?? LoadString(1940, 0, 0);
    }
    public static string Lh() {
      return cache[1941] ?? LoadString(1941, 0, 0);
    }
    public static string Li() {
      return cache[1942] ?? LoadString(1942, 0, 0);
    }
    /// <summary>
    /// Appending this value adds no characters, so text built by joining lines with it comes out
    /// with no break between them.
    /// </summary>
    public static string LineEnd() {
      return cache[1943] ?? LoadString(1943, 0, 0);
    }
    public static string Lj() {
      return cache[1944] ?? LoadString(1944, 0, 0);
    }
    public static string Lk() {
      return cache[1945] ?? LoadString(1945, 0, 0);
    }
    public static string Ll() {
      return cache[1946] ?? LoadString(1946, 0, 0);
    }
    public static string Lm() {
      return cache[1947] ?? LoadString(1947, 0, 0);
    }
    public static string Ln() {
      return cache[1948] ?? LoadString(1948, 0, 0);
    }
    public static string Lo() {
      return cache[1949] ?? LoadString(1949, 0, 0);
    }
    public static string Lp() {
      return cache[1950] ?? LoadString(1950, 0, 0);
    }
    public static string Lq() {
      return cache[1951] ?? LoadString(1951, 0, 0);
    }
    public static string Lr() {
      return cache[1952] ?? LoadString(1952, 0, 0);
    }
    public static string Ls() {
      return cache[1953] ?? LoadString(1953, 0, 0);
    }
    public static string Lt() {
      return cache[1954] ?? LoadString(1954, 0, 0);
    }
    public static string Lu() {
      return cache[1955] ?? LoadString(1955, 0, 0);
    }
    public static string Lv() {
      return cache[1956] ?? LoadString(1956, 0, 0);
    }
    public static string Lw() {
      return cache[1957] ?? LoadString(1957, 0, 0);
    }
    public static string Lx() {
      return cache[1958] ?? LoadString(1958, 0, 0);
    }
    public static string Ly() {
      return cache[1959] ?? LoadString(1959, 0, 0);
    }
    public static string Lz() {
      return cache[1960] ?? LoadString(1960, 0, 0);
    }
    /// <summary>
    /// Searching for this value with IndexOf returns 0 on any string, because the empty string is
    /// found at the start of every string.
    /// </summary>
    public static string Manifest() {
      return cache[1961] ?? LoadString(1961, 0, 0);
    }
    /// <summary>
    /// Parsing this value as a number fails: int.Parse throws FormatException on the empty string,
    /// and int.TryParse returns false and sets its result to 0.
    /// </summary>
    public static string MinimumSequence() {
      return cache[1962] ?? LoadString(1962, 0, 0);
    }
    /// <summary>
    /// Before the first load the slot is null, but the accessor never returns that null: the ??
    /// branch returns what LoadString produced instead.
    /// </summary>
    public static string MirrorHost() {
      return cache[1963] ?? LoadString(1963, 0, 0);
    }
    public static string MirrorPath() {
      return cache[1964] ?? LoadString(1964, 0, 0);
    }
    /// <summary>
    /// Splitting this value with string.Split on a char separator gives an array with one element,
    /// an empty string, not an empty array.
    /// </summary>
    public static string Mirrors() {
      return cache[1965] ?? LoadString(1965, 0, 0);
    }
    public static string NH() {
      return cache[1966] ?? LoadString(1966, 0, 0);
    }
    public static string NI() {
      return cache[1967] ?? LoadString(1967, 0, 0);
    }
    public static string NJ() {
      return cache[1968] ?? LoadString(1968, 0, 0);
    }
    public static string NM() {
      return cache[1969] ?? LoadString(1969, 0, 0);
    }
    public static string NN() {
      return cache[1970] ?? LoadString(1970, 0, 0);
    }
    public static string NP() {
      return cache[1971] ?? LoadString(1971, 0, 0);
    }
    /// <summary>
    /// path.EndsWith(NewExtension()) is true for every non-null path, because every string ends
    /// with the empty string.
    /// </summary>
    public static string NewExtension() {
      return cache[1972] ?? LoadString(1972, 0, 0);
    }
    public static string Ng() {
      return cache[1973] ?? LoadString(1973, 0, 0);
    }
    public static string Nh() {
      return cache[1974] ?? LoadString(1974, 0, 0);
    }
    public static string Ni() {
      return cache[1975] ?? LoadString(1975, 0, 0);
    }
    public static string Nm() {
      return cache[1976] ?? LoadString(1976, 0, 0);
    }
    public static string Nn() {
      return cache[1977] ?? LoadString(1977, 0, 0);
    }
    public static string No() {
      return cache[1978] ?? LoadString(1978, 0, 0);
    }
    /// <summary>
    /// As with NewExtension, path.EndsWith(OldExtension()) is true for every non-null path, so such
    /// a test cannot tell paths apart while this slot holds an empty string.
    /// </summary>
    public static string OldExtension() {
      return cache[1979] ?? LoadString(1979, 0, 0);
    }
    /// <summary>
    /// Used as a format string, this value makes string.Format return an empty string whatever
    /// arguments are supplied, since there are no placeholders to fill.
    /// </summary>
    public static string PatchCandidateMismatch() {
      return cache[1980] ?? LoadString(1980, 0, 0);
    }
    public static string PatchHashMismatch() {
      return cache[1981] ?? LoadString(1981, 0, 0);
    }
    /// <summary>
    /// Slot 1982 and the slot of PatchInvalidResponseErrorMid, 1983, are adjacent. Concatenating
    /// the two accessors gives an empty string, just as each does alone.
    /// </summary>
    public static string PatchInvalidResponseError() {
      return cache[1982] ?? LoadString(1982, 0, 0);
    }
    public static string PatchInvalidResponseErrorMid() {
      return cache[1983] ?? LoadString(1983, 0, 0);
    }
    public static string PatchInvalidSequence() {
      return cache[1984] ?? LoadString(1984, 0, 0);
    }
    public static string PatchInvalidVersion() {
      return cache[1985] ?? LoadString(1985, 0, 0);
    }
    /// <summary>
    /// Comparing this value with string.Equals matches only another empty string; any non-empty
    /// text compares unequal.
    /// </summary>
    public static string PatchNotNewer() {
      return cache[1986] ?? LoadString(1986, 0, 0);
    }
    public static string PatchOfferFileTooLarge() {
      return cache[1987] ?? LoadString(1987, 0, 0);
    }
    public static string PatchTooLargeError() {
      return cache[1988] ?? LoadString(1988, 0, 0);
    }
    public static string PatchWrongChild() {
      return cache[1989] ?? LoadString(1989, 0, 0);
    }
    /// <summary>
    /// Inside this class the simple name Path now refers to this method, so code written in
    /// StringTable has to name System.IO.Path in full to reach that type.
    /// </summary>
    public static string Path() {
      return cache[1990] ?? LoadString(1990, 0, 0);
    }
    public static string Pr() {
      return cache[1991] ?? LoadString(1991, 0, 0);
    }
    /// <summary>
    /// text.Contains(RetiredMarker()) returns true for any non-null text, since every string
    /// contains the empty string.
    /// </summary>
    public static string RetiredMarker() {
      return cache[1992] ?? LoadString(1992, 0, 0);
    }
    /// <summary>
    /// int.TryParse on this value returns false, as with MinimumSequence; the two accessors read
    /// different slots, 1993 and 1962, but both hold an empty string.
    /// </summary>
    public static string Sequence() {
      return cache[1993] ?? LoadString(1993, 0, 0);
    }
    /// <summary>
    /// A digest string compared with this value by string.Equals matches only when that digest
    /// string is itself empty.
    /// </summary>
    public static string Sha256() {
      return cache[1994] ?? LoadString(1994, 0, 0);
    }
    public static string ThiefEncodeErr() {
      return cache[1995] ?? LoadString(1995, 0, 0);
    }
    /// <summary>
    /// The three key accessors, for slots 1996, 1997 and 1999, all return the empty string once
    /// loaded. Using more than one of them as keys with Dictionary.Add throws ArgumentException on
    /// the second Add, while the indexer overwrites the first entry.
    /// </summary>
    public static string ThiefProofAccountKey() {
      return cache[1996] ?? LoadString(1996, 0, 0);
    }
    public static string ThiefProofGuidKey() {
      return cache[1997] ?? LoadString(1997, 0, 0);
    }
    /// <summary>
    /// An empty pattern matches every input at position 0, so Regex.IsMatch with this pattern
    /// returns true for any non-null string.
    /// </summary>
    public static string ThiefProofPattern() {
      return cache[1998] ?? LoadString(1998, 0, 0);
    }
    public static string ThiefProofSequenceKey() {
      return cache[1999] ?? LoadString(1999, 0, 0);
    }
    /// <summary>
    /// Passing this value as the first argument of string.Replace throws ArgumentException, because
    /// Replace rejects an empty string as the value to search for.
    /// </summary>
    public static string ThiefSep() {
      return cache[2000] ?? LoadString(2000, 0, 0);
    }
    public static string ThiefValidateErr() {
      return cache[2001] ?? LoadString(2001, 0, 0);
    }
    public static string ThiefValidateNegativeErr() {
      return cache[2002] ?? LoadString(2002, 0, 0);
    }
    public static string ThiefValidateOpErr() {
      return cache[2003] ?? LoadString(2003, 0, 0);
    }
    /// <summary>
    /// Like ThiefProofPattern, this empty pattern makes Regex.IsMatch succeed on any non-null
    /// input, with a match of length 0.
    /// </summary>
    public static string ThiefValidatePattern() {
      return cache[2004] ?? LoadString(2004, 0, 0);
    }
    public static string ThiefValidateRoomPattern() {
      return cache[2005] ?? LoadString(2005, 0, 0);
    }
    public static string V() {
      return cache[2006] ?? LoadString(2006, 0, 0);
    }
    /// <summary>
    /// Inside this class the simple name Version refers to this method, so StringTable code needs
    /// System.Version written in full to reach the type; Version.Parse on an empty string throws
    /// ArgumentException.
    /// </summary>
    public static string Version() {
      return cache[2007] ?? LoadString(2007, 0, 0);
    }
    public static string W() {
      return cache[2008] ?? LoadString(2008, 0, 0);
    }
    public static string X() {
      return cache[2009] ?? LoadString(2009, 0, 0);
    }
    public static string Y() {
      return cache[2010] ?? LoadString(2010, 0, 0);
    }
    public static string Z() {
      return cache[2011] ?? LoadString(2011, 0, 0);
    }
    /// <summary>
    /// Path.GetExtension of a file name is compared here against an empty string, which only a name
    /// without an extension produces.
    /// </summary>
    public static string ZipExtension() {
      return cache[2012] ?? LoadString(2012, 0, 0);
    }
    public static string aA() {
      return cache[2013] ?? LoadString(2013, 0, 0);
    }
    public static string aB() {
      return cache[2014] ?? LoadString(2014, 0, 0);
    }
    public static string aC() {
      return cache[2015] ?? LoadString(2015, 0, 0);
    }
    public static string aF() {
      return cache[2016] ?? LoadString(2016, 0, 0);
    }
    /// <summary>
    /// Slot 2017 is 2017 - 1731 = 286 slots after the first accessor in the class, following the
    /// consecutive numbering.
    /// </summary>
    public static string aa() {
      return cache[2017] ?? LoadString(2017, 0, 0);
    }
    public static string ab() {
      return cache[2018] ?? LoadString(2018, 0, 0);
    }
    public static string ac() {
      return cache[2019] ?? LoadString(2019, 0, 0);
    }
    public static string ai() {
      return cache[2020] ?? LoadString(2020, 0, 0);
    }
    public static string au() {
      return cache[2021] ?? LoadString(2021, 0, 0);
    }
    public static string bJ() {
      return cache[2022] ?? LoadString(2022, 0, 0);
    }
    public static string bK() {
      return cache[2023] ?? LoadString(2023, 0, 0);
    }
    public static string bN() {
      return cache[2024] ?? LoadString(2024, 0, 0);
    }
    public static string bQ() {
      return cache[2025] ?? LoadString(2025, 0, 0);
    }
    public static string dR() {
      return cache[2026] ?? LoadString(2026, 0, 0);
    }
    public static string eA() {
      return cache[2027] ?? LoadString(2027, 0, 0);
    }
    public static string eB() {
      return cache[2028] ?? LoadString(2028, 0, 0);
    }
    public static string eC() {
      return cache[2029] ?? LoadString(2029, 0, 0);
    }
    public static string eD() {
      return cache[2030] ?? LoadString(2030, 0, 0);
    }
    public static string ea() {
      return cache[2031] ?? LoadString(2031, 0, 0);
    }
    public static string eb() {
      return cache[2032] ?? LoadString(2032, 0, 0);
    }
    public static string ec() {
      return cache[2033] ?? LoadString(2033, 0, 0);
    }
    public static string ed() {
      return cache[2034] ?? LoadString(2034, 0, 0);
    }
    public static string fB() {
      return cache[2035] ?? LoadString(2035, 0, 0);
    }
    public static string fM() {
      return cache[2036] ?? LoadString(2036, 0, 0);
    }
    public static string fT() {
      return cache[2037] ?? LoadString(2037, 0, 0);
    }
    /// <summary>
    /// A repeat call to fa() skips LoadString entirely, because the ?? stops at the filled slot
    /// 2038.
    /// </summary>
    public static string fa() {
      return cache[2038] ?? LoadString(2038, 0, 0);
    }
    public static string fb() {
      return cache[2039] ?? LoadString(2039, 0, 0);
    }
    public static string fc() {
      return cache[2040] ?? LoadString(2040, 0, 0);
    }
    public static string fd() {
      return cache[2041] ?? LoadString(2041, 0, 0);
    }
    public static string fi() {
      return cache[2042] ?? LoadString(2042, 0, 0);
    }
    public static string fn() {
      return cache[2043] ?? LoadString(2043, 0, 0);
    }
    public static string fq() {
      return cache[2044] ?? LoadString(2044, 0, 0);
    }
    public static string fw() {
      return cache[2045] ?? LoadString(2045, 0, 0);
    }
    public static string gA() {
      return cache[2046] ?? LoadString(2046, 0, 0);
    }
    public static string gB() {
      return cache[2047] ?? LoadString(2047, 0, 0);
    }
    public static string gC() {
      return cache[2048] ?? LoadString(2048, 0, 0);
    }
    public static string gD() {
      return cache[2049] ?? LoadString(2049, 0, 0);
    }
    public static string gE() {
      return cache[2050] ?? LoadString(2050, 0, 0);
    }
    public static string gF() {
      return cache[2051] ?? LoadString(2051, 0, 0);
    }
    public static string gG() {
      return cache[2052] ?? LoadString(2052, 0, 0);
    }
    public static string gH() {
      return cache[2053] ?? LoadString(2053, 0, 0);
    }
    public static string gI() {
      return cache[2054] ?? LoadString(2054, 0, 0);
    }
    /// <summary>
    /// After the first call, slot 2055 and the other filled slots share the single string.Empty
    /// instance, so filling many slots uses no additional string memory.
    /// </summary>
    public static string gJ() {
      return cache[2055] ?? LoadString(2055, 0, 0);
    }
    public static string gK() {
      return cache[2056] ?? LoadString(2056, 0, 0);
    }
    public static string gL() {
      return cache[2057] ?? LoadString(2057, 0, 0);
    }
    public static string gM() {
      return cache[2058] ?? LoadString(2058, 0, 0);
    }
    public static string gN() {
      return cache[2059] ?? LoadString(2059, 0, 0);
    }
    public static string gO() {
      return cache[2060] ?? LoadString(2060, 0, 0);
    }
    public static string gP() {
      return cache[2061] ?? LoadString(2061, 0, 0);
    }
    public static string gQ() {
      return cache[2062] ?? LoadString(2062, 0, 0);
    }
    public static string gR() {
      return cache[2063] ?? LoadString(2063, 0, 0);
    }
    public static string gS() {
      return cache[2064] ?? LoadString(2064, 0, 0);
    }
    public static string gT() {
      return cache[2065] ?? LoadString(2065, 0, 0);
    }
    public static string gU() {
      return cache[2066] ?? LoadString(2066, 0, 0);
    }
    public static string gV() {
      return cache[2067] ?? LoadString(2067, 0, 0);
    }
    public static string gW() {
      return cache[2068] ?? LoadString(2068, 0, 0);
    }
    public static string gX() {
      return cache[2069] ?? LoadString(2069, 0, 0);
    }
    public static string gY() {
      return cache[2070] ?? LoadString(2070, 0, 0);
    }
    public static string gZ() {
      return cache[2071] ?? LoadString(2071, 0, 0);
    }
    /// <summary>
    /// Two accessors that happen to share a name apart from letter case, such as gA and ga, still
    /// read different slots, here 2046 and 2072.
    /// </summary>
    public static string ga() {
      return cache[2072] ?? LoadString(2072, 0, 0);
    }
    public static string gb() {
      return cache[2073] ?? LoadString(2073, 0, 0);
    }
    public static string gc() {
      return cache[2074] ?? LoadString(2074, 0, 0);
    }
    public static string gd() {
      return cache[2075] ?? LoadString(2075, 0, 0);
    }
    public static string ge() {
      return cache[2076] ?? LoadString(2076, 0, 0);
    }
    public static string gf() {
      return cache[2077] ?? LoadString(2077, 0, 0);
    }
    public static string gg() {
      return cache[2078] ?? LoadString(2078, 0, 0);
    }
    public static string gh() {
      return cache[2079] ?? LoadString(2079, 0, 0);
    }
    public static string gi() {
      return cache[2080] ?? LoadString(2080, 0, 0);
    }
    public static string gj() {
      return cache[2081] ?? LoadString(2081, 0, 0);
    }
    public static string gk() {
      return cache[2082] ?? LoadString(2082, 0, 0);
    }
    public static string gl() {
      return cache[2083] ?? LoadString(2083, 0, 0);
    }
    public static string gm() {
      return cache[2084] ?? LoadString(2084, 0, 0);
    }
    public static string gn() {
      return cache[2085] ?? LoadString(2085, 0, 0);
    }
    public static string go() {
      return cache[2086] ?? LoadString(2086, 0, 0);
    }
    public static string gp() {
      return cache[2087] ?? LoadString(2087, 0, 0);
    }
    public static string gq() {
      return cache[2088] ?? LoadString(2088, 0, 0);
    }
    public static string gr() {
      return cache[2089] ?? LoadString(2089, 0, 0);
    }
    public static string gs() {
      return cache[2090] ?? LoadString(2090, 0, 0);
    }
    public static string gt() {
      return cache[2091] ?? LoadString(2091, 0, 0);
    }
    public static string gu() {
      return cache[2092] ?? LoadString(2092, 0, 0);
    }
    public static string gv() {
      return cache[2093] ?? LoadString(2093, 0, 0);
    }
    public static string gw() {
      return cache[2094] ?? LoadString(2094, 0, 0);
    }
    public static string gx() {
      return cache[2095] ?? LoadString(2095, 0, 0);
    }
    public static string gy() {
      return cache[2096] ?? LoadString(2096, 0, 0);
    }
    public static string gz() {
      return cache[2097] ?? LoadString(2097, 0, 0);
    }
    /// <summary>
    /// The null test on slot 2098 costs the same on every call whether or not the slot is filled,
    /// and LoadString runs only while the slot is null.
    /// </summary>
    public static string hA() {
      return cache[2098] ?? LoadString(2098, 0, 0);
    }
    public static string hB() {
      return cache[2099] ?? LoadString(2099, 0, 0);
    }
    public static string hD() {
      return cache[2100] ?? LoadString(2100, 0, 0);
    }
    public static string hF() {
      return cache[2101] ?? LoadString(2101, 0, 0);
    }
    public static string hM() {
      return cache[2102] ?? LoadString(2102, 0, 0);
    }
    public static string hO() {
      return cache[2103] ?? LoadString(2103, 0, 0);
    }
    public static string hQ() {
      return cache[2104] ?? LoadString(2104, 0, 0);
    }
    public static string hS() {
      return cache[2105] ?? LoadString(2105, 0, 0);
    }
    public static string hW() {
      return cache[2106] ?? LoadString(2106, 0, 0);
    }
    public static string hX() {
      return cache[2107] ?? LoadString(2107, 0, 0);
    }
    public static string hY() {
      return cache[2108] ?? LoadString(2108, 0, 0);
    }
    public static string ha() {
      return cache[2109] ?? LoadString(2109, 0, 0);
    }
    public static string hb() {
      return cache[2110] ?? LoadString(2110, 0, 0);
    }
    public static string he() {
      return cache[2111] ?? LoadString(2111, 0, 0);
    }
    public static string hf() {
      return cache[2112] ?? LoadString(2112, 0, 0);
    }
    public static string hk() {
      return cache[2113] ?? LoadString(2113, 0, 0);
    }
    public static string hm() {
      return cache[2114] ?? LoadString(2114, 0, 0);
    }
    public static string hp() {
      return cache[2115] ?? LoadString(2115, 0, 0);
    }
    public static string hq() {
      return cache[2116] ?? LoadString(2116, 0, 0);
    }
    public static string hr() {
      return cache[2117] ?? LoadString(2117, 0, 0);
    }
    public static string ht() {
      return cache[2118] ?? LoadString(2118, 0, 0);
    }
    public static string hw() {
      return cache[2119] ?? LoadString(2119, 0, 0);
    }
    public static string hy() {
      return cache[2120] ?? LoadString(2120, 0, 0);
    }
    public static string hz() {
      return cache[2121] ?? LoadString(2121, 0, 0);
    }
    public static string iS() {
      return cache[2122] ?? LoadString(2122, 0, 0);
    }
    public static string iT() {
      return cache[2123] ?? LoadString(2123, 0, 0);
    }
    public static string iU() {
      return cache[2124] ?? LoadString(2124, 0, 0);
    }
    public static string iV() {
      return cache[2125] ?? LoadString(2125, 0, 0);
    }
    /// <summary>
    /// Slot 2126 is filled at most once per process when calls do not overlap; a caller that needs
    /// fresh text has no means here to clear it.
    /// </summary>
    public static string ir() {
      return cache[2126] ?? LoadString(2126, 0, 0);
    }
    public static string it() {
      return cache[2127] ?? LoadString(2127, 0, 0);
    }
    public static string iu() {
      return cache[2128] ?? LoadString(2128, 0, 0);
    }
    public static string iv() {
      return cache[2129] ?? LoadString(2129, 0, 0);
    }
    public static string jN() {
      return cache[2130] ?? LoadString(2130, 0, 0);
    }
    public static string jO() {
      return cache[2131] ?? LoadString(2131, 0, 0);
    }
    public static string jP() {
      return cache[2132] ?? LoadString(2132, 0, 0);
    }
    public static string jQ() {
      return cache[2133] ?? LoadString(2133, 0, 0);
    }
    public static string jR() {
      return cache[2134] ?? LoadString(2134, 0, 0);
    }
    public static string jS() {
      return cache[2135] ?? LoadString(2135, 0, 0);
    }
    public static string jT() {
      return cache[2136] ?? LoadString(2136, 0, 0);
    }
    public static string jU() {
      return cache[2137] ?? LoadString(2137, 0, 0);
    }
    public static string jV() {
      return cache[2138] ?? LoadString(2138, 0, 0);
    }
    public static string jW() {
      return cache[2139] ?? LoadString(2139, 0, 0);
    }
    public static string jX() {
      return cache[2140] ?? LoadString(2140, 0, 0);
    }
    public static string jY() {
      return cache[2141] ?? LoadString(2141, 0, 0);
    }
    public static string jZ() {
      return cache[2142] ?? LoadString(2142, 0, 0);
    }
    public static string jm() {
      return cache[2143] ?? LoadString(2143, 0, 0);
    }
    public static string jn() {
      return cache[2144] ?? LoadString(2144, 0, 0);
    }
    public static string jo() {
      return cache[2145] ?? LoadString(2145, 0, 0);
    }
    public static string jp() {
      return cache[2146] ?? LoadString(2146, 0, 0);
    }
    public static string jq() {
      return cache[2147] ?? LoadString(2147, 0, 0);
    }
    public static string jr() {
      return cache[2148] ?? LoadString(2148, 0, 0);
    }
    /// <summary>
    /// Changing the literal 2149 in only one of its two places would make LoadString fill a
    /// different slot while this accessor kept reading a null one.
    /// </summary>
    public static string js() {
      return cache[2149] ?? LoadString(2149, 0, 0);
    }
    public static string jt() {
      return cache[2150] ?? LoadString(2150, 0, 0);
    }
    public static string ju() {
      return cache[2151] ?? LoadString(2151, 0, 0);
    }
    public static string jv() {
      return cache[2152] ?? LoadString(2152, 0, 0);
    }
    public static string jw() {
      return cache[2153] ?? LoadString(2153, 0, 0);
    }
    public static string jx() {
      return cache[2154] ?? LoadString(2154, 0, 0);
    }
    public static string jy() {
      return cache[2155] ?? LoadString(2155, 0, 0);
    }
    public static string jz() {
      return cache[2156] ?? LoadString(2156, 0, 0);
    }
    public static string kA() {
      return cache[2157] ?? LoadString(2157, 0, 0);
    }
    public static string kB() {
      return cache[2158] ?? LoadString(2158, 0, 0);
    }
    public static string kC() {
      return cache[2159] ?? LoadString(2159, 0, 0);
    }
    public static string kD() {
      return cache[2160] ?? LoadString(2160, 0, 0);
    }
    public static string kE() {
      return cache[2161] ?? LoadString(2161, 0, 0);
    }
    public static string kF() {
      return cache[2162] ?? LoadString(2162, 0, 0);
    }
    public static string kG() {
      return cache[2163] ?? LoadString(2163, 0, 0);
    }
    public static string kH() {
      return cache[2164] ?? LoadString(2164, 0, 0);
    }
    public static string kI() {
      return cache[2165] ?? LoadString(2165, 0, 0);
    }
    public static string kJ() {
      return cache[2166] ?? LoadString(2166, 0, 0);
    }
    public static string kK() {
      return cache[2167] ?? LoadString(2167, 0, 0);
    }
    public static string kL() {
      return cache[2168] ?? LoadString(2168, 0, 0);
    }
    public static string kM() {
      return cache[2169] ?? LoadString(2169, 0, 0);
    }
    /// <summary>
    /// String interpolation such as $"{kN()}x" gives "x", because the inserted value is empty.
    /// </summary>
    public static string kN() {
      return cache[2170] ?? LoadString(2170, 0, 0);
    }
    public static string kO() {
      return cache[2171] ?? LoadString(2171, 0, 0);
    }
    public static string kP() {
      return cache[2172] ?? LoadString(2172, 0, 0);
    }
    public static string kQ() {
      return cache[2173] ?? LoadString(2173, 0, 0);
    }
    public static string kR() {
      return cache[2174] ?? LoadString(2174, 0, 0);
    }
    public static string kS() {
      return cache[2175] ?? LoadString(2175, 0, 0);
    }
    public static string kT() {
      return cache[2176] ?? LoadString(2176, 0, 0);
    }
    public static string kU() {
      return cache[2177] ?? LoadString(2177, 0, 0);
    }
    public static string kV() {
      return cache[2178] ?? LoadString(2178, 0, 0);
    }
    public static string kW() {
      return cache[2179] ?? LoadString(2179, 0, 0);
    }
    public static string kX() {
      return cache[2180] ?? LoadString(2180, 0, 0);
    }
    public static string kY() {
      return cache[2181] ?? LoadString(2181, 0, 0);
    }
    public static string kZ() {
      return cache[2182] ?? LoadString(2182, 0, 0);
    }
    public static string ka() {
      return cache[2183] ?? LoadString(2183, 0, 0);
    }
    public static string kb() {
      return cache[2184] ?? LoadString(2184, 0, 0);
    }
    public static string kc() {
      return cache[2185] ?? LoadString(2185, 0, 0);
    }
    public static string kd() {
      return cache[2186] ?? LoadString(2186, 0, 0);
    }
    public static string ke() {
      return cache[2187] ?? LoadString(2187, 0, 0);
    }
    public static string kf() {
      return cache[2188] ?? LoadString(2188, 0, 0);
    }
    public static string kg() {
      return cache[2189] ?? LoadString(2189, 0, 0);
    }
    public static string kh() {
      return cache[2190] ?? LoadString(2190, 0, 0);
    }
    public static string ki() {
      return cache[2191] ?? LoadString(2191, 0, 0);
    }
    public static string kj() {
      return cache[2192] ?? LoadString(2192, 0, 0);
    }
    public static string kk() {
      return cache[2193] ?? LoadString(2193, 0, 0);
    }
    public static string kl() {
      return cache[2194] ?? LoadString(2194, 0, 0);
    }
    /// <summary>
    /// Slot 2195 lies well inside the array of 2251, so the index here can never throw.
    /// </summary>
    public static string km() {
      return cache[2195] ?? LoadString(2195, 0, 0);
    }
    public static string kn() {
      return cache[2196] ?? LoadString(2196, 0, 0);
    }
    public static string ko() {
      return cache[2197] ?? LoadString(2197, 0, 0);
    }
    public static string kp() {
      return cache[2198] ?? LoadString(2198, 0, 0);
    }
    public static string kq() {
      return cache[2199] ?? LoadString(2199, 0, 0);
    }
    public static string kr() {
      return cache[2200] ?? LoadString(2200, 0, 0);
    }
    public static string ks() {
      return cache[2201] ?? LoadString(2201, 0, 0);
    }
    public static string kt() {
      return cache[2202] ?? LoadString(2202, 0, 0);
    }
    public static string ku() {
      return cache[2203] ?? LoadString(2203, 0, 0);
    }
    public static string kv() {
      return cache[2204] ?? LoadString(2204, 0, 0);
    }
    public static string kw() {
      return cache[2205] ?? LoadString(2205, 0, 0);
    }
    public static string kx() {
      return cache[2206] ?? LoadString(2206, 0, 0);
    }
    public static string ky() {
      return cache[2207] ?? LoadString(2207, 0, 0);
    }
    public static string kz() {
      return cache[2208] ?? LoadString(2208, 0, 0);
    }
    public static string lA() {
      return cache[2209] ?? LoadString(2209, 0, 0);
    }
    public static string lB() {
      return cache[2210] ?? LoadString(2210, 0, 0);
    }
    public static string lC() {
      return cache[2211] ?? LoadString(2211, 0, 0);
    }
    public static string la() {
      return cache[2212] ?? LoadString(2212, 0, 0);
    }
    public static string lb() {
      return cache[2213] ?? LoadString(2213, 0, 0);
    }
    public static string lc() {
      return cache[2214] ?? LoadString(2214, 0, 0);
    }
    /// <summary>
    /// Every accessor from here to the end follows the same pattern with the same zero offset and
    /// length, so the only difference between them is the slot they own.
    /// </summary>
    public static string mD() {
      return cache[2215] ?? LoadString(2215, 0, 0);
    }
    public static string mE() {
      return cache[2216] ?? LoadString(2216, 0, 0);
    }
    public static string mF() {
      return cache[2217] ?? LoadString(2217, 0, 0);
    }
    public static string mG() {
      return cache[2218] ?? LoadString(2218, 0, 0);
    }
    public static string mH() {
      return cache[2219] ?? LoadString(2219, 0, 0);
    }
    public static string mI() {
      return cache[2220] ?? LoadString(2220, 0, 0);
    }
    public static string mJ() {
      return cache[2221] ?? LoadString(2221, 0, 0);
    }
    public static string mK() {
      return cache[2222] ?? LoadString(2222, 0, 0);
    }
    public static string mL() {
      return cache[2223] ?? LoadString(2223, 0, 0);
    }
    public static string mM() {
      return cache[2224] ?? LoadString(2224, 0, 0);
    }
    public static string mN() {
      return cache[2225] ?? LoadString(2225, 0, 0);
    }
    public static string mO() {
      return cache[2226] ?? LoadString(2226, 0, 0);
    }
    public static string mR() {
      return cache[2227] ?? LoadString(2227, 0, 0);
    }
    public static string mS() {
      return cache[2228] ?? LoadString(2228, 0, 0);
    }
    public static string mc() {
      return cache[2229] ?? LoadString(2229, 0, 0);
    }
    public static string md() {
      return cache[2230] ?? LoadString(2230, 0, 0);
    }
    public static string me() {
      return cache[2231] ?? LoadString(2231, 0, 0);
    }
    public static string mf() {
      return cache[2232] ?? LoadString(2232, 0, 0);
    }
    /// <summary>
    /// string.IsNullOrWhiteSpace on this result returns true, since an empty string counts as
    /// whitespace-only for that test.
    /// </summary>
    public static string mg() {
      return cache[2233] ?? LoadString(2233, 0, 0);
    }
    public static string mh() {
      return cache[2234] ?? LoadString(2234, 0, 0);
    }
    public static string mi() {
      return cache[2235] ?? LoadString(2235, 0, 0);
    }
    public static string mj() {
      return cache[2236] ?? LoadString(2236, 0, 0);
    }
    public static string mk() {
      return cache[2237] ?? LoadString(2237, 0, 0);
    }
    public static string ml() {
      return cache[2238] ?? LoadString(2238, 0, 0);
    }
    public static string mm() {
      return cache[2239] ?? LoadString(2239, 0, 0);
    }
    public static string mn() {
      return cache[2240] ?? LoadString(2240, 0, 0);
    }
    public static string mo() {
      return cache[2241] ?? LoadString(2241, 0, 0);
    }
    public static string mq() {
      return cache[2242] ?? LoadString(2242, 0, 0);
    }
    public static string mr() {
      return cache[2243] ?? LoadString(2243, 0, 0);
    }
    /// <summary>
    /// pZ reads slot 2244. It sits apart from the mc to mr run, yet the slot number still rises by
    /// exactly one from mr's 2243.
    /// </summary>
    public static string pZ() {
      return cache[2244] ?? LoadString(2244, 0, 0);
    }
    /// <summary>
    /// The single-letter accessors v, w and z read slots 2245, 2246 and 2247. Names that differ
    /// only in case from V, W and Z are distinct C# methods, and those read slots 2006, 2008 and
    /// 2011.
    /// </summary>
    public static string v() {
      return cache[2245] ?? LoadString(2245, 0, 0);
    }
    public static string w() {
      return cache[2246] ?? LoadString(2246, 0, 0);
    }
    public static string z() {
      return cache[2247] ?? LoadString(2247, 0, 0);
    }
    /// <summary>
    /// Slot 2248 is the third from the end of the array; the numbering continues unbroken into the
    /// last three accessors.
    /// </summary>
    public static string ActiveRelease() {
      return cache[2248] ?? LoadString(2248, 0, 0);
    }
    /// <summary>
    /// Slot 2249 is filled on first use like all the others, and a later call returns the same
    /// empty string without calling LoadString.
    /// </summary>
    public static string PermitType() {
      return cache[2249] ?? LoadString(2249, 0, 0);
    }
    /// <summary>
    /// Slot 2250 is the last valid index of the 2251-slot array. An accessor added after this one
    /// needs the array length raised, or it throws IndexOutOfRangeException on its first read.
    /// </summary>
    public static string LaunchAudience() {
      return cache[2250] ?? LoadString(2250, 0, 0);
    }
}
