namespace FenriNor.Core;

public static class AcBaAnnouncement
{
	/// <summary>What Sect returns for text that names no single sect.</summary>
	public const string Unknown = "UNKNOWN_INCOMPATIBLE";

	private static readonly (string Sect, string[] Words)[] Sects =
	[
		("Boranı",["Boranı"]),
		("Oyı Qırı",["Oyı Qırı"]),
		("Actos",["Actos"]),
		("Adətdən Kənar Əsnaflar",["Adətdən Kənar Əsnaflar","Adətdən kənar Əsnaflar"]),
		("Bir Herf Uşağı",["Bir Herf Uşağı","Bir herf Uşağı"]),
		("Sığal Səngallı",["Sığal Səngallı"]),
		("Xosor",["Xosor"]),
		("Birmənalıların Ləğvi",["Birmənalıların Ləğvi"]),
		("Birmənalılar",["Birmənalılar"]),
		("Ərköyünlərin Sərgisi",["Ərköyünlərin Sərgisi"]),
		("Dələduzların Oyunu",["Dələduzların Oyunu"]),
		("Fırıldaqçıların Köçü",["Fırıldaqçıların Köçü"]),
		("Tövsiyə Edilmir",["Tövsiyə Edilmir"])
	];

	public static string Sect(string text)
	{
		// Text passes when it carries both MLG and Autocheque, or MLS on its own; case is ignored,
		// and null text throws.
		if (!(text.Contains("MLG", StringComparison.OrdinalIgnoreCase) && text.Contains("Autocheque", StringComparison.OrdinalIgnoreCase))
		    && text.IndexOf("MLS", StringComparison.OrdinalIgnoreCase) < 0)
			return Unknown;
		// A category counts once, however many of its words appear. A word counts only outside the
		// longer words of other categories that contain it, so "Birmənalılar" is not found inside
		// "Birmənalıların Ləğvi".
		var matches = Sects.Where(x => x.Words.Any(b => Sects.Where(o => o.Sect != x.Sect).SelectMany(o => o.Words)
			.Where(o => o.Contains(b, StringComparison.OrdinalIgnoreCase))
			.Aggregate(text, (t, o) => t.Replace(o, " ", StringComparison.OrdinalIgnoreCase))
			.Contains(b, StringComparison.OrdinalIgnoreCase))).Select(x => x.Sect).ToArray();
		// No match and several matches both give the unknown marker, so the order of Sects never
		// changes the result.
		return matches.Length == 1 ? matches[0] : Unknown;
	}
}
