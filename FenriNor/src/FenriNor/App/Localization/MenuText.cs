namespace FenriNor.App.Localization
{

/// <summary>
/// The app's string table. Files reach it as MenuText, Resources.StringTable and Messages.StringTable.
/// </summary>
internal partial class MenuText
{
    /// <summary>
    /// One slot per entry; null means the entry is not loaded yet.
    /// </summary>
    private static readonly string?[] cache = new string?[891];

    /// <summary>
    /// The packed string store these entries are read from is not part of this source, so every
    /// entry is cached and read as empty.
    /// </summary>
    private static string LoadString(int index, int offset, int length) {
      return cache[index] = string.Empty;
    }

    public static string AccountDisabled() {
      return cache[0] ?? LoadString(0, 0, 0);
    }
    public static string AccountGridStyleKey() {
      return cache[1] ?? LoadString(1, 0, 0);
    }
    public static string AccountRemovedSuffix() {
      return cache[2] ?? LoadString(2, 0, 0);
    }
    public static string AckCompleted() {
      return cache[3] ?? LoadString(3, 0, 0);
    }
    public static string ActionSource() {
      return cache[4] ?? LoadString(4, 0, 0);
    }
    public static string AddImage() {
      return cache[5] ?? LoadString(5, 0, 0);
    }
    public static string AddImageTemplate() {
      return cache[6] ?? LoadString(6, 0, 0);
    }
    public static string AdvancedHeader() {
      return cache[7] ?? LoadString(7, 0, 0);
    }
    public static string AllBots() {
      return cache[8] ?? LoadString(8, 0, 0);
    }
    public static string AlternateSelectionKey() {
      return cache[9] ?? LoadString(9, 0, 0);
    }
    public static string AppendImage() {
      return cache[10] ?? LoadString(10, 0, 0);
    }
    public static string AppliedSuffix() {
      return cache[11] ?? LoadString(11, 0, 0);
    }
    public static string ApplyReason() {
      return cache[12] ?? LoadString(12, 0, 0);
    }
    public static string AtLoginScreen() {
      return cache[13] ?? LoadString(13, 0, 0);
    }
    public static string AutoResumedSuffix() {
      return cache[14] ?? LoadString(14, 0, 0);
    }
    public static string AutoStartupLabel() {
      return cache[15] ?? LoadString(15, 0, 0);
    }
    public static string BG() {
      return cache[16] ?? LoadString(16, 0, 0);
    }
    public static string BH() {
      return cache[17] ?? LoadString(17, 0, 0);
    }
    public static string BQ() {
      return cache[18] ?? LoadString(18, 0, 0);
    }
    public static string BR() {
      return cache[19] ?? LoadString(19, 0, 0);
    }
    public static string BX() {
      return cache[20] ?? LoadString(20, 0, 0);
    }
    public static string BeadMemoryFile() {
      return cache[21] ?? LoadString(21, 0, 0);
    }
    public static string Bf() {
      return cache[22] ?? LoadString(22, 0, 0);
    }
    public static string BlankText() {
      return cache[23] ?? LoadString(23, 0, 0);
    }
    public static string BridgeAccountName() {
      return cache[24] ?? LoadString(24, 0, 0);
    }
    public static string BridgeErrorLogged() {
      return cache[25] ?? LoadString(25, 0, 0);
    }
    public static string BridgeErrorPrefix() {
      return cache[26] ?? LoadString(26, 0, 0);
    }
    public static string BridgeReceiptTimeout() {
      return cache[27] ?? LoadString(27, 0, 0);
    }
    public static string CU() {
      return cache[28] ?? LoadString(28, 0, 0);
    }
    public static string CharacterDraftPrefix() {
      return cache[29] ?? LoadString(29, 0, 0);
    }
    public static string CharacterFoundPrefix() {
      return cache[30] ?? LoadString(30, 0, 0);
    }
    public static string CharacterFoundSuffix() {
      return cache[31] ?? LoadString(31, 0, 0);
    }
    public static string CharacterRemovedSuffix() {
      return cache[32] ?? LoadString(32, 0, 0);
    }
    public static string ChatClose() {
      return cache[33] ?? LoadString(33, 0, 0);
    }
    public static string ChatFieldSeparator() {
      return cache[34] ?? LoadString(34, 0, 0);
    }
    public static string ChatJoinSeparator() {
      return cache[35] ?? LoadString(35, 0, 0);
    }
    public static string ChatLogPrefix() {
      return cache[36] ?? LoadString(36, 0, 0);
    }
    public static string ChatOpen() {
      return cache[37] ?? LoadString(37, 0, 0);
    }
    public static string ChatTimeFormat() {
      return cache[38] ?? LoadString(38, 0, 0);
    }
    public static string ClearLabel() {
      return cache[39] ?? LoadString(39, 0, 0);
    }
    public static string ClientsUpdatedAt() {
      return cache[40] ?? LoadString(40, 0, 0);
    }
    public static string CloseLabel() {
      return cache[41] ?? LoadString(41, 0, 0);
    }
    public static string ClosingParenthesis() {
      return cache[42] ?? LoadString(42, 0, 0);
    }
    public static string CloudProfileFailed() {
      return cache[43] ?? LoadString(43, 0, 0);
    }
    public static string CloudSaved() {
      return cache[44] ?? LoadString(44, 0, 0);
    }
    public static string Colon() {
      return cache[45] ?? LoadString(45, 0, 0);
    }
    public static string CommandLogPrefix() {
      return cache[46] ?? LoadString(46, 0, 0);
    }
    public static string Ct() {
      return cache[47] ?? LoadString(47, 0, 0);
    }
    public static string DL() {
      return cache[48] ?? LoadString(48, 0, 0);
    }
    public static string Db() {
      return cache[49] ?? LoadString(49, 0, 0);
    }
    public static string DefaultDelay() {
      return cache[50] ?? LoadString(50, 0, 0);
    }
    public static string DefaultLauncherOption() {
      return cache[51] ?? LoadString(51, 0, 0);
    }
    public static string DefaultSelectionKey() {
      return cache[52] ?? LoadString(52, 0, 0);
    }
    public static string DefaultText() {
      return cache[53] ?? LoadString(53, 0, 0);
    }
    public static string DelayLabel() {
      return cache[54] ?? LoadString(54, 0, 0);
    }
    public static string DesktopStatusOnly() {
      return cache[55] ?? LoadString(55, 0, 0);
    }
    public static string DetailSeparator() {
      return cache[56] ?? LoadString(56, 0, 0);
    }
    public static string DisabledSuffix() {
      return cache[57] ?? LoadString(57, 0, 0);
    }
    public static string Dl() {
      return cache[58] ?? LoadString(58, 0, 0);
    }
    public static string DraftFalse() {
      return cache[59] ?? LoadString(59, 0, 0);
    }
    public static string DraftSaved() {
      return cache[60] ?? LoadString(60, 0, 0);
    }
    public static string DraftTrue() {
      return cache[61] ?? LoadString(61, 0, 0);
    }
    public static string DragHandleTag() {
      return cache[62] ?? LoadString(62, 0, 0);
    }
    public static string DuplicateMemberText() {
      return cache[63] ?? LoadString(63, 0, 0);
    }
    public static string EmptyGuid() {
      return cache[64] ?? LoadString(64, 0, 0);
    }
    public static string EmptyText() {
      return cache[65] ?? LoadString(65, 0, 0);
    }
    public static string EnabledKeySuffix() {
      return cache[66] ?? LoadString(66, 0, 0);
    }
    public static string EnabledSuffix() {
      return cache[67] ?? LoadString(67, 0, 0);
    }
    public static string ErrorSeparator() {
      return cache[68] ?? LoadString(68, 0, 0);
    }
    public static string ExtraEntryName() {
      return cache[69] ?? LoadString(69, 0, 0);
    }
    public static string FileMenuName() {
      return cache[70] ?? LoadString(70, 0, 0);
    }
    public static string FillSize() {
      return cache[71] ?? LoadString(71, 0, 0);
    }
    public static string FirstSlotTime() {
      return cache[72] ?? LoadString(72, 0, 0);
    }
    public static string FooterText() {
      return cache[73] ?? LoadString(73, 0, 0);
    }
    public static string GlobalFeaturePrefix() {
      return cache[74] ?? LoadString(74, 0, 0);
    }
    public static string GraphBridgeMissing() {
      return cache[75] ?? LoadString(75, 0, 0);
    }
    public static string GraphBuffSaved() {
      return cache[76] ?? LoadString(76, 0, 0);
    }
    public static string GraphNeedsBridgeLogin() {
      return cache[77] ?? LoadString(77, 0, 0);
    }
    public static string GraphRestoreFailed() {
      return cache[78] ?? LoadString(78, 0, 0);
    }
    public static string GraphSaveError() {
      return cache[79] ?? LoadString(79, 0, 0);
    }
    public static string GraphSwitched() {
      return cache[80] ?? LoadString(80, 0, 0);
    }
    public static string GraphSwitching() {
      return cache[81] ?? LoadString(81, 0, 0);
    }
    public static string GraphTelemetryMismatch() {
      return cache[82] ?? LoadString(82, 0, 0);
    }
    public static string GraphicsCapability() {
      return cache[83] ?? LoadString(83, 0, 0);
    }
    public static string GridStyleKey() {
      return cache[84] ?? LoadString(84, 0, 0);
    }
    public static string HeadingText() {
      return cache[85] ?? LoadString(85, 0, 0);
    }
    public static string HiddenWindowFileError() {
      return cache[86] ?? LoadString(86, 0, 0);
    }
    public static string HiddenWindowFilePrefix() {
      return cache[87] ?? LoadString(87, 0, 0);
    }
    public static string HideFailedDiagnosticPrefix() {
      return cache[88] ?? LoadString(88, 0, 0);
    }
    public static string HintBrushKey() {
      return cache[89] ?? LoadString(89, 0, 0);
    }
    public static string HolesSuffix() {
      return cache[90] ?? LoadString(90, 0, 0);
    }
    public static string IdleStateName() {
      return cache[91] ?? LoadString(91, 0, 0);
    }
    public static string Ik() {
      return cache[92] ?? LoadString(92, 0, 0);
    }
    public static string ImageTooLarge() {
      return cache[93] ?? LoadString(93, 0, 0);
    }
    public static string InfoText() {
      return cache[94] ?? LoadString(94, 0, 0);
    }
    public static string KK() {
      return cache[95] ?? LoadString(95, 0, 0);
    }
    public static string KL() {
      return cache[96] ?? LoadString(96, 0, 0);
    }
    public static string Ka() {
      return cache[97] ?? LoadString(97, 0, 0);
    }
    public static string KillFailedSeparator() {
      return cache[98] ?? LoadString(98, 0, 0);
    }
    public static string KillFailedText() {
      return cache[99] ?? LoadString(99, 0, 0);
    }
    public static string LabelMenuKey() {
      return cache[100] ?? LoadString(100, 0, 0);
    }
    public static string LaunchedClientsFile() {
      return cache[101] ?? LoadString(101, 0, 0);
    }
    public static string ListEditorKey() {
      return cache[102] ?? LoadString(102, 0, 0);
    }
    public static string ListSeparator() {
      return cache[103] ?? LoadString(103, 0, 0);
    }
    public static string LoadLabel() {
      return cache[104] ?? LoadString(104, 0, 0);
    }
    public static string LoggedInPrefix() {
      return cache[105] ?? LoadString(105, 0, 0);
    }
    public static string LoginErrorDiagnosticPrefix() {
      return cache[106] ?? LoadString(106, 0, 0);
    }
    public static string LoginErrorPrefix() {
      return cache[107] ?? LoadString(107, 0, 0);
    }
    public static string LoginErrorSuffix() {
      return cache[108] ?? LoadString(108, 0, 0);
    }
    public static string LoginFirst() {
      return cache[109] ?? LoadString(109, 0, 0);
    }
    public static string LoginPrecheckFailed() {
      return cache[110] ?? LoadString(110, 0, 0);
    }
    public static string LoginScreenState() {
      return cache[111] ?? LoadString(111, 0, 0);
    }
    public static string LoginStateCleared() {
      return cache[112] ?? LoadString(112, 0, 0);
    }
    public static string LoginSucceeded() {
      return cache[113] ?? LoadString(113, 0, 0);
    }
    public static string LogoutFailedPrefix() {
      return cache[114] ?? LoadString(114, 0, 0);
    }
    public static string LogoutFailedSeparator() {
      return cache[115] ?? LoadString(115, 0, 0);
    }
    public static string LookupDeviceIdString() {
      return cache[116] ?? LoadString(116, 0, 0);
    }
    public static string LookupInitialString() {
      return cache[117] ?? LoadString(117, 0, 0);
    }
    public static string LookupString100() {
      return cache[118] ?? LoadString(118, 0, 0);
    }
    public static string LookupString1023() {
      return cache[119] ?? LoadString(119, 0, 0);
    }
    public static string LookupString1041() {
      return cache[120] ?? LoadString(120, 0, 0);
    }
    public static string LookupString1075() {
      return cache[121] ?? LoadString(121, 0, 0);
    }
    public static string LookupString1102() {
      return cache[122] ?? LoadString(122, 0, 0);
    }
    public static string LookupString1103() {
      return cache[123] ?? LoadString(123, 0, 0);
    }
    public static string LookupString1104() {
      return cache[124] ?? LoadString(124, 0, 0);
    }
    public static string LookupString1105() {
      return cache[125] ?? LoadString(125, 0, 0);
    }
    public static string LookupString1106() {
      return cache[126] ?? LoadString(126, 0, 0);
    }
    public static string LookupString1107() {
      return cache[127] ?? LoadString(127, 0, 0);
    }
    public static string LookupString1108() {
      return cache[128] ?? LoadString(128, 0, 0);
    }
    public static string LookupString1109() {
      return cache[129] ?? LoadString(129, 0, 0);
    }
    public static string LookupString1110() {
      return cache[130] ?? LoadString(130, 0, 0);
    }
    public static string LookupString1111() {
      return cache[131] ?? LoadString(131, 0, 0);
    }
    public static string LookupString1112() {
      return cache[132] ?? LoadString(132, 0, 0);
    }
    public static string LookupString1113() {
      return cache[133] ?? LoadString(133, 0, 0);
    }
    public static string LookupString1114() {
      return cache[134] ?? LoadString(134, 0, 0);
    }
    public static string LookupString1115() {
      return cache[135] ?? LoadString(135, 0, 0);
    }
    public static string LookupString1116() {
      return cache[136] ?? LoadString(136, 0, 0);
    }
    public static string LookupString1117() {
      return cache[137] ?? LoadString(137, 0, 0);
    }
    public static string LookupString1118() {
      return cache[138] ?? LoadString(138, 0, 0);
    }
    public static string LookupString1119() {
      return cache[139] ?? LoadString(139, 0, 0);
    }
    public static string LookupString1120() {
      return cache[140] ?? LoadString(140, 0, 0);
    }
    public static string LookupString1121() {
      return cache[141] ?? LoadString(141, 0, 0);
    }
    public static string LookupString1122() {
      return cache[142] ?? LoadString(142, 0, 0);
    }
    public static string LookupString1123() {
      return cache[143] ?? LoadString(143, 0, 0);
    }
    public static string LookupString1124() {
      return cache[144] ?? LoadString(144, 0, 0);
    }
    public static string LookupString1125() {
      return cache[145] ?? LoadString(145, 0, 0);
    }
    public static string LookupString1126() {
      return cache[146] ?? LoadString(146, 0, 0);
    }
    public static string LookupString1127() {
      return cache[147] ?? LoadString(147, 0, 0);
    }
    public static string LookupString1128() {
      return cache[148] ?? LoadString(148, 0, 0);
    }
    public static string LookupString1129() {
      return cache[149] ?? LoadString(149, 0, 0);
    }
    public static string LookupString1130() {
      return cache[150] ?? LoadString(150, 0, 0);
    }
    public static string LookupString1131() {
      return cache[151] ?? LoadString(151, 0, 0);
    }
    public static string LookupString1132() {
      return cache[152] ?? LoadString(152, 0, 0);
    }
    public static string LookupString1133() {
      return cache[153] ?? LoadString(153, 0, 0);
    }
    public static string LookupString1134() {
      return cache[154] ?? LoadString(154, 0, 0);
    }
    public static string LookupString1135() {
      return cache[155] ?? LoadString(155, 0, 0);
    }
    public static string LookupString1136() {
      return cache[156] ?? LoadString(156, 0, 0);
    }
    public static string LookupString1137() {
      return cache[157] ?? LoadString(157, 0, 0);
    }
    public static string LookupString118() {
      return cache[158] ?? LoadString(158, 0, 0);
    }
    public static string LookupString124() {
      return cache[159] ?? LoadString(159, 0, 0);
    }
    public static string LookupString125() {
      return cache[160] ?? LoadString(160, 0, 0);
    }
    public static string LookupString1326() {
      return cache[161] ?? LoadString(161, 0, 0);
    }
    public static string LookupString136() {
      return cache[162] ?? LoadString(162, 0, 0);
    }
    public static string LookupString138() {
      return cache[163] ?? LoadString(163, 0, 0);
    }
    public static string LookupString142() {
      return cache[164] ?? LoadString(164, 0, 0);
    }
    public static string LookupString145() {
      return cache[165] ?? LoadString(165, 0, 0);
    }
    public static string LookupString146() {
      return cache[166] ?? LoadString(166, 0, 0);
    }
    public static string LookupString150() {
      return cache[167] ?? LoadString(167, 0, 0);
    }
    public static string LookupString154() {
      return cache[168] ?? LoadString(168, 0, 0);
    }
    public static string LookupString157() {
      return cache[169] ?? LoadString(169, 0, 0);
    }
    public static string LookupString158() {
      return cache[170] ?? LoadString(170, 0, 0);
    }
    public static string LookupString159() {
      return cache[171] ?? LoadString(171, 0, 0);
    }
    public static string LookupString160() {
      return cache[172] ?? LoadString(172, 0, 0);
    }
    public static string LookupString161() {
      return cache[173] ?? LoadString(173, 0, 0);
    }
    public static string LookupString162() {
      return cache[174] ?? LoadString(174, 0, 0);
    }
    public static string LookupString1628() {
      return cache[175] ?? LoadString(175, 0, 0);
    }
    public static string LookupString163() {
      return cache[176] ?? LoadString(176, 0, 0);
    }
    public static string LookupString164() {
      return cache[177] ?? LoadString(177, 0, 0);
    }
    public static string LookupString165() {
      return cache[178] ?? LoadString(178, 0, 0);
    }
    public static string LookupString166() {
      return cache[179] ?? LoadString(179, 0, 0);
    }
    public static string LookupString167() {
      return cache[180] ?? LoadString(180, 0, 0);
    }
    public static string LookupString168() {
      return cache[181] ?? LoadString(181, 0, 0);
    }
    public static string LookupString169() {
      return cache[182] ?? LoadString(182, 0, 0);
    }
    public static string LookupString170() {
      return cache[183] ?? LoadString(183, 0, 0);
    }
    public static string LookupString171() {
      return cache[184] ?? LoadString(184, 0, 0);
    }
    public static string LookupString172() {
      return cache[185] ?? LoadString(185, 0, 0);
    }
    public static string LookupString173() {
      return cache[186] ?? LoadString(186, 0, 0);
    }
    public static string LookupString174() {
      return cache[187] ?? LoadString(187, 0, 0);
    }
    public static string LookupString175() {
      return cache[188] ?? LoadString(188, 0, 0);
    }
    public static string LookupString176() {
      return cache[189] ?? LoadString(189, 0, 0);
    }
    public static string LookupString177() {
      return cache[190] ?? LoadString(190, 0, 0);
    }
    public static string LookupString178() {
      return cache[191] ?? LoadString(191, 0, 0);
    }
    public static string LookupString179() {
      return cache[192] ?? LoadString(192, 0, 0);
    }
    public static string LookupString180() {
      return cache[193] ?? LoadString(193, 0, 0);
    }
    public static string LookupString181() {
      return cache[194] ?? LoadString(194, 0, 0);
    }
    public static string LookupString182() {
      return cache[195] ?? LoadString(195, 0, 0);
    }
    public static string LookupString183() {
      return cache[196] ?? LoadString(196, 0, 0);
    }
    public static string LookupString184() {
      return cache[197] ?? LoadString(197, 0, 0);
    }
    public static string LookupString185() {
      return cache[198] ?? LoadString(198, 0, 0);
    }
    public static string LookupString186() {
      return cache[199] ?? LoadString(199, 0, 0);
    }
    public static string LookupString187() {
      return cache[200] ?? LoadString(200, 0, 0);
    }
    public static string LookupString188() {
      return cache[201] ?? LoadString(201, 0, 0);
    }
    public static string LookupString189() {
      return cache[202] ?? LoadString(202, 0, 0);
    }
    public static string LookupString190() {
      return cache[203] ?? LoadString(203, 0, 0);
    }
    public static string LookupString191() {
      return cache[204] ?? LoadString(204, 0, 0);
    }
    public static string LookupString192() {
      return cache[205] ?? LoadString(205, 0, 0);
    }
    public static string LookupString193() {
      return cache[206] ?? LoadString(206, 0, 0);
    }
    public static string LookupString194() {
      return cache[207] ?? LoadString(207, 0, 0);
    }
    public static string LookupString195() {
      return cache[208] ?? LoadString(208, 0, 0);
    }
    public static string LookupString196() {
      return cache[209] ?? LoadString(209, 0, 0);
    }
    public static string LookupString197() {
      return cache[210] ?? LoadString(210, 0, 0);
    }
    public static string LookupString198() {
      return cache[211] ?? LoadString(211, 0, 0);
    }
    public static string LookupString199() {
      return cache[212] ?? LoadString(212, 0, 0);
    }
    public static string LookupString200() {
      return cache[213] ?? LoadString(213, 0, 0);
    }
    public static string LookupString2008() {
      return cache[214] ?? LoadString(214, 0, 0);
    }
    public static string LookupString2009() {
      return cache[215] ?? LoadString(215, 0, 0);
    }
    public static string LookupString201() {
      return cache[216] ?? LoadString(216, 0, 0);
    }
    public static string LookupString2010() {
      return cache[217] ?? LoadString(217, 0, 0);
    }
    public static string LookupString2011() {
      return cache[218] ?? LoadString(218, 0, 0);
    }
    public static string LookupString2014() {
      return cache[219] ?? LoadString(219, 0, 0);
    }
    public static string LookupString202() {
      return cache[220] ?? LoadString(220, 0, 0);
    }
    public static string LookupString203() {
      return cache[221] ?? LoadString(221, 0, 0);
    }
    public static string LookupString204() {
      return cache[222] ?? LoadString(222, 0, 0);
    }
    public static string LookupString205() {
      return cache[223] ?? LoadString(223, 0, 0);
    }
    public static string LookupString206() {
      return cache[224] ?? LoadString(224, 0, 0);
    }
    public static string LookupString207() {
      return cache[225] ?? LoadString(225, 0, 0);
    }
    public static string LookupString208() {
      return cache[226] ?? LoadString(226, 0, 0);
    }
    public static string LookupString209() {
      return cache[227] ?? LoadString(227, 0, 0);
    }
    public static string LookupString210() {
      return cache[228] ?? LoadString(228, 0, 0);
    }
    public static string LookupString2101() {
      return cache[229] ?? LoadString(229, 0, 0);
    }
    public static string LookupString211() {
      return cache[230] ?? LoadString(230, 0, 0);
    }
    public static string LookupString2110() {
      return cache[231] ?? LoadString(231, 0, 0);
    }
    public static string LookupString2111() {
      return cache[232] ?? LoadString(232, 0, 0);
    }
    public static string LookupString2112() {
      return cache[233] ?? LoadString(233, 0, 0);
    }
    public static string LookupString2113() {
      return cache[234] ?? LoadString(234, 0, 0);
    }
    public static string LookupString2114() {
      return cache[235] ?? LoadString(235, 0, 0);
    }
    public static string LookupString2115() {
      return cache[236] ?? LoadString(236, 0, 0);
    }
    public static string LookupString2116() {
      return cache[237] ?? LoadString(237, 0, 0);
    }
    public static string LookupString2117() {
      return cache[238] ?? LoadString(238, 0, 0);
    }
    public static string LookupString2118() {
      return cache[239] ?? LoadString(239, 0, 0);
    }
    public static string LookupString2119() {
      return cache[240] ?? LoadString(240, 0, 0);
    }
    public static string LookupString212() {
      return cache[241] ?? LoadString(241, 0, 0);
    }
    public static string LookupString2120() {
      return cache[242] ?? LoadString(242, 0, 0);
    }
    public static string LookupString2121() {
      return cache[243] ?? LoadString(243, 0, 0);
    }
    public static string LookupString2122() {
      return cache[244] ?? LoadString(244, 0, 0);
    }
    public static string LookupString2123() {
      return cache[245] ?? LoadString(245, 0, 0);
    }
    public static string LookupString2124() {
      return cache[246] ?? LoadString(246, 0, 0);
    }
    public static string LookupString2125() {
      return cache[247] ?? LoadString(247, 0, 0);
    }
    public static string LookupString2126() {
      return cache[248] ?? LoadString(248, 0, 0);
    }
    public static string LookupString213() {
      return cache[249] ?? LoadString(249, 0, 0);
    }
    public static string LookupString214() {
      return cache[250] ?? LoadString(250, 0, 0);
    }
    public static string LookupString215() {
      return cache[251] ?? LoadString(251, 0, 0);
    }
    public static string LookupString216() {
      return cache[252] ?? LoadString(252, 0, 0);
    }
    public static string LookupString217() {
      return cache[253] ?? LoadString(253, 0, 0);
    }
    public static string LookupString218() {
      return cache[254] ?? LoadString(254, 0, 0);
    }
    public static string LookupString219() {
      return cache[255] ?? LoadString(255, 0, 0);
    }
    public static string LookupString220() {
      return cache[256] ?? LoadString(256, 0, 0);
    }
    public static string LookupString221() {
      return cache[257] ?? LoadString(257, 0, 0);
    }
    public static string LookupString222() {
      return cache[258] ?? LoadString(258, 0, 0);
    }
    public static string LookupString223() {
      return cache[259] ?? LoadString(259, 0, 0);
    }
    public static string LookupString224() {
      return cache[260] ?? LoadString(260, 0, 0);
    }
    public static string LookupString225() {
      return cache[261] ?? LoadString(261, 0, 0);
    }
    public static string LookupString226() {
      return cache[262] ?? LoadString(262, 0, 0);
    }
    public static string LookupString227() {
      return cache[263] ?? LoadString(263, 0, 0);
    }
    public static string LookupString228() {
      return cache[264] ?? LoadString(264, 0, 0);
    }
    public static string LookupString229() {
      return cache[265] ?? LoadString(265, 0, 0);
    }
    public static string LookupString230() {
      return cache[266] ?? LoadString(266, 0, 0);
    }
    public static string LookupString231() {
      return cache[267] ?? LoadString(267, 0, 0);
    }
    public static string LookupString232() {
      return cache[268] ?? LoadString(268, 0, 0);
    }
    public static string LookupString233() {
      return cache[269] ?? LoadString(269, 0, 0);
    }
    public static string LookupString234() {
      return cache[270] ?? LoadString(270, 0, 0);
    }
    public static string LookupString235() {
      return cache[271] ?? LoadString(271, 0, 0);
    }
    public static string LookupString236() {
      return cache[272] ?? LoadString(272, 0, 0);
    }
    public static string LookupString237() {
      return cache[273] ?? LoadString(273, 0, 0);
    }
    public static string LookupString238() {
      return cache[274] ?? LoadString(274, 0, 0);
    }
    public static string LookupString239() {
      return cache[275] ?? LoadString(275, 0, 0);
    }
    public static string LookupString240() {
      return cache[276] ?? LoadString(276, 0, 0);
    }
    public static string LookupString241() {
      return cache[277] ?? LoadString(277, 0, 0);
    }
    public static string LookupString242() {
      return cache[278] ?? LoadString(278, 0, 0);
    }
    public static string LookupString243() {
      return cache[279] ?? LoadString(279, 0, 0);
    }
    public static string LookupString244() {
      return cache[280] ?? LoadString(280, 0, 0);
    }
    public static string LookupString245() {
      return cache[281] ?? LoadString(281, 0, 0);
    }
    public static string LookupString246() {
      return cache[282] ?? LoadString(282, 0, 0);
    }
    public static string LookupString247() {
      return cache[283] ?? LoadString(283, 0, 0);
    }
    public static string LookupString248() {
      return cache[284] ?? LoadString(284, 0, 0);
    }
    public static string LookupString249() {
      return cache[285] ?? LoadString(285, 0, 0);
    }
    public static string LookupString250() {
      return cache[286] ?? LoadString(286, 0, 0);
    }
    public static string LookupString251() {
      return cache[287] ?? LoadString(287, 0, 0);
    }
    public static string LookupString252() {
      return cache[288] ?? LoadString(288, 0, 0);
    }
    public static string LookupString253() {
      return cache[289] ?? LoadString(289, 0, 0);
    }
    public static string LookupString254() {
      return cache[290] ?? LoadString(290, 0, 0);
    }
    public static string LookupString255() {
      return cache[291] ?? LoadString(291, 0, 0);
    }
    public static string LookupString256() {
      return cache[292] ?? LoadString(292, 0, 0);
    }
    public static string LookupString257() {
      return cache[293] ?? LoadString(293, 0, 0);
    }
    public static string LookupString258() {
      return cache[294] ?? LoadString(294, 0, 0);
    }
    public static string LookupString259() {
      return cache[295] ?? LoadString(295, 0, 0);
    }
    public static string LookupString260() {
      return cache[296] ?? LoadString(296, 0, 0);
    }
    public static string LookupString261() {
      return cache[297] ?? LoadString(297, 0, 0);
    }
    public static string LookupString262() {
      return cache[298] ?? LoadString(298, 0, 0);
    }
    public static string LookupString263() {
      return cache[299] ?? LoadString(299, 0, 0);
    }
    public static string LookupString264() {
      return cache[300] ?? LoadString(300, 0, 0);
    }
    public static string LookupString265() {
      return cache[301] ?? LoadString(301, 0, 0);
    }
    public static string LookupString266() {
      return cache[302] ?? LoadString(302, 0, 0);
    }
    public static string LookupString267() {
      return cache[303] ?? LoadString(303, 0, 0);
    }
    public static string LookupString268() {
      return cache[304] ?? LoadString(304, 0, 0);
    }
    public static string LookupString269() {
      return cache[305] ?? LoadString(305, 0, 0);
    }
    public static string LookupString270() {
      return cache[306] ?? LoadString(306, 0, 0);
    }
    public static string LookupString271() {
      return cache[307] ?? LoadString(307, 0, 0);
    }
    public static string LookupString272() {
      return cache[308] ?? LoadString(308, 0, 0);
    }
    public static string LookupString273() {
      return cache[309] ?? LoadString(309, 0, 0);
    }
    public static string LookupString274() {
      return cache[310] ?? LoadString(310, 0, 0);
    }
    public static string LookupString275() {
      return cache[311] ?? LoadString(311, 0, 0);
    }
    public static string LookupString276() {
      return cache[312] ?? LoadString(312, 0, 0);
    }
    public static string LookupString277() {
      return cache[313] ?? LoadString(313, 0, 0);
    }
    public static string LookupString278() {
      return cache[314] ?? LoadString(314, 0, 0);
    }
    public static string LookupString279() {
      return cache[315] ?? LoadString(315, 0, 0);
    }
    public static string LookupString280() {
      return cache[316] ?? LoadString(316, 0, 0);
    }
    public static string LookupString281() {
      return cache[317] ?? LoadString(317, 0, 0);
    }
    public static string LookupString282() {
      return cache[318] ?? LoadString(318, 0, 0);
    }
    public static string LookupString283() {
      return cache[319] ?? LoadString(319, 0, 0);
    }
    public static string LookupString284() {
      return cache[320] ?? LoadString(320, 0, 0);
    }
    public static string LookupString285() {
      return cache[321] ?? LoadString(321, 0, 0);
    }
    public static string LookupString286() {
      return cache[322] ?? LoadString(322, 0, 0);
    }
    public static string LookupString287() {
      return cache[323] ?? LoadString(323, 0, 0);
    }
    public static string LookupString288() {
      return cache[324] ?? LoadString(324, 0, 0);
    }
    public static string LookupString289() {
      return cache[325] ?? LoadString(325, 0, 0);
    }
    public static string LookupString290() {
      return cache[326] ?? LoadString(326, 0, 0);
    }
    public static string LookupString291() {
      return cache[327] ?? LoadString(327, 0, 0);
    }
    public static string LookupString292() {
      return cache[328] ?? LoadString(328, 0, 0);
    }
    public static string LookupString293() {
      return cache[329] ?? LoadString(329, 0, 0);
    }
    public static string LookupString294() {
      return cache[330] ?? LoadString(330, 0, 0);
    }
    public static string LookupString295() {
      return cache[331] ?? LoadString(331, 0, 0);
    }
    public static string LookupString296() {
      return cache[332] ?? LoadString(332, 0, 0);
    }
    public static string LookupString297() {
      return cache[333] ?? LoadString(333, 0, 0);
    }
    public static string LookupString298() {
      return cache[334] ?? LoadString(334, 0, 0);
    }
    public static string LookupString299() {
      return cache[335] ?? LoadString(335, 0, 0);
    }
    public static string LookupString300() {
      return cache[336] ?? LoadString(336, 0, 0);
    }
    public static string LookupString301() {
      return cache[337] ?? LoadString(337, 0, 0);
    }
    public static string LookupString302() {
      return cache[338] ?? LoadString(338, 0, 0);
    }
    public static string LookupString303() {
      return cache[339] ?? LoadString(339, 0, 0);
    }
    public static string LookupString312() {
      return cache[340] ?? LoadString(340, 0, 0);
    }
    public static string LookupString313() {
      return cache[341] ?? LoadString(341, 0, 0);
    }
    public static string LookupString357() {
      return cache[342] ?? LoadString(342, 0, 0);
    }
    public static string LookupString386() {
      return cache[343] ?? LoadString(343, 0, 0);
    }
    public static string LookupString394() {
      return cache[344] ?? LoadString(344, 0, 0);
    }
    public static string LookupString395() {
      return cache[345] ?? LoadString(345, 0, 0);
    }
    public static string LookupString397() {
      return cache[346] ?? LoadString(346, 0, 0);
    }
    public static string LookupString403() {
      return cache[347] ?? LoadString(347, 0, 0);
    }
    public static string LookupString406() {
      return cache[348] ?? LoadString(348, 0, 0);
    }
    public static string LookupString412() {
      return cache[349] ?? LoadString(349, 0, 0);
    }
    public static string LookupString415() {
      return cache[350] ?? LoadString(350, 0, 0);
    }
    public static string LookupString417() {
      return cache[351] ?? LoadString(351, 0, 0);
    }
    public static string LookupString418() {
      return cache[352] ?? LoadString(352, 0, 0);
    }
    public static string LookupString419() {
      return cache[353] ?? LoadString(353, 0, 0);
    }
    public static string LookupString420() {
      return cache[354] ?? LoadString(354, 0, 0);
    }
    public static string LookupString421() {
      return cache[355] ?? LoadString(355, 0, 0);
    }
    public static string LookupString422() {
      return cache[356] ?? LoadString(356, 0, 0);
    }
    public static string LookupString423() {
      return cache[357] ?? LoadString(357, 0, 0);
    }
    public static string LookupString424() {
      return cache[358] ?? LoadString(358, 0, 0);
    }
    public static string LookupString425() {
      return cache[359] ?? LoadString(359, 0, 0);
    }
    public static string LookupString426() {
      return cache[360] ?? LoadString(360, 0, 0);
    }
    public static string LookupString427() {
      return cache[361] ?? LoadString(361, 0, 0);
    }
    public static string LookupString428() {
      return cache[362] ?? LoadString(362, 0, 0);
    }
    public static string LookupString429() {
      return cache[363] ?? LoadString(363, 0, 0);
    }
    public static string LookupString430() {
      return cache[364] ?? LoadString(364, 0, 0);
    }
    public static string LookupString431() {
      return cache[365] ?? LoadString(365, 0, 0);
    }
    public static string LookupString432() {
      return cache[366] ?? LoadString(366, 0, 0);
    }
    public static string LookupString433() {
      return cache[367] ?? LoadString(367, 0, 0);
    }
    public static string LookupString434() {
      return cache[368] ?? LoadString(368, 0, 0);
    }
    public static string LookupString435() {
      return cache[369] ?? LoadString(369, 0, 0);
    }
    public static string LookupString436() {
      return cache[370] ?? LoadString(370, 0, 0);
    }
    public static string LookupString437() {
      return cache[371] ?? LoadString(371, 0, 0);
    }
    public static string LookupString438() {
      return cache[372] ?? LoadString(372, 0, 0);
    }
    public static string LookupString439() {
      return cache[373] ?? LoadString(373, 0, 0);
    }
    public static string LookupString440() {
      return cache[374] ?? LoadString(374, 0, 0);
    }
    public static string LookupString441() {
      return cache[375] ?? LoadString(375, 0, 0);
    }
    public static string LookupString442() {
      return cache[376] ?? LoadString(376, 0, 0);
    }
    public static string LookupString443() {
      return cache[377] ?? LoadString(377, 0, 0);
    }
    public static string LookupString444() {
      return cache[378] ?? LoadString(378, 0, 0);
    }
    public static string LookupString445() {
      return cache[379] ?? LoadString(379, 0, 0);
    }
    public static string LookupString446() {
      return cache[380] ?? LoadString(380, 0, 0);
    }
    public static string LookupString447() {
      return cache[381] ?? LoadString(381, 0, 0);
    }
    public static string LookupString448() {
      return cache[382] ?? LoadString(382, 0, 0);
    }
    public static string LookupString449() {
      return cache[383] ?? LoadString(383, 0, 0);
    }
    public static string LookupString450() {
      return cache[384] ?? LoadString(384, 0, 0);
    }
    public static string LookupString451() {
      return cache[385] ?? LoadString(385, 0, 0);
    }
    public static string LookupString452() {
      return cache[386] ?? LoadString(386, 0, 0);
    }
    public static string LookupString453() {
      return cache[387] ?? LoadString(387, 0, 0);
    }
    public static string LookupString454() {
      return cache[388] ?? LoadString(388, 0, 0);
    }
    public static string LookupString455() {
      return cache[389] ?? LoadString(389, 0, 0);
    }
    public static string LookupString456() {
      return cache[390] ?? LoadString(390, 0, 0);
    }
    public static string LookupString457() {
      return cache[391] ?? LoadString(391, 0, 0);
    }
    public static string LookupString458() {
      return cache[392] ?? LoadString(392, 0, 0);
    }
    public static string LookupString459() {
      return cache[393] ?? LoadString(393, 0, 0);
    }
    public static string LookupString460() {
      return cache[394] ?? LoadString(394, 0, 0);
    }
    public static string LookupString461() {
      return cache[395] ?? LoadString(395, 0, 0);
    }
    public static string LookupString462() {
      return cache[396] ?? LoadString(396, 0, 0);
    }
    public static string LookupString463() {
      return cache[397] ?? LoadString(397, 0, 0);
    }
    public static string LookupString464() {
      return cache[398] ?? LoadString(398, 0, 0);
    }
    public static string LookupString465() {
      return cache[399] ?? LoadString(399, 0, 0);
    }
    public static string LookupString466() {
      return cache[400] ?? LoadString(400, 0, 0);
    }
    public static string LookupString467() {
      return cache[401] ?? LoadString(401, 0, 0);
    }
    public static string LookupString468() {
      return cache[402] ?? LoadString(402, 0, 0);
    }
    public static string LookupString469() {
      return cache[403] ?? LoadString(403, 0, 0);
    }
    public static string LookupString470() {
      return cache[404] ?? LoadString(404, 0, 0);
    }
    public static string LookupString471() {
      return cache[405] ?? LoadString(405, 0, 0);
    }
    public static string LookupString472() {
      return cache[406] ?? LoadString(406, 0, 0);
    }
    public static string LookupString473() {
      return cache[407] ?? LoadString(407, 0, 0);
    }
    public static string LookupString474() {
      return cache[408] ?? LoadString(408, 0, 0);
    }
    public static string LookupString475() {
      return cache[409] ?? LoadString(409, 0, 0);
    }
    public static string LookupString476() {
      return cache[410] ?? LoadString(410, 0, 0);
    }
    public static string LookupString477() {
      return cache[411] ?? LoadString(411, 0, 0);
    }
    public static string LookupString478() {
      return cache[412] ?? LoadString(412, 0, 0);
    }
    public static string LookupString479() {
      return cache[413] ?? LoadString(413, 0, 0);
    }
    public static string LookupString480() {
      return cache[414] ?? LoadString(414, 0, 0);
    }
    public static string LookupString481() {
      return cache[415] ?? LoadString(415, 0, 0);
    }
    public static string LookupString482() {
      return cache[416] ?? LoadString(416, 0, 0);
    }
    public static string LookupString483() {
      return cache[417] ?? LoadString(417, 0, 0);
    }
    public static string LookupString484() {
      return cache[418] ?? LoadString(418, 0, 0);
    }
    public static string LookupString485() {
      return cache[419] ?? LoadString(419, 0, 0);
    }
    public static string LookupString486() {
      return cache[420] ?? LoadString(420, 0, 0);
    }
    public static string LookupString487() {
      return cache[421] ?? LoadString(421, 0, 0);
    }
    public static string LookupString488() {
      return cache[422] ?? LoadString(422, 0, 0);
    }
    public static string LookupString489() {
      return cache[423] ?? LoadString(423, 0, 0);
    }
    public static string LookupString490() {
      return cache[424] ?? LoadString(424, 0, 0);
    }
    public static string LookupString491() {
      return cache[425] ?? LoadString(425, 0, 0);
    }
    public static string LookupString492() {
      return cache[426] ?? LoadString(426, 0, 0);
    }
    public static string LookupString493() {
      return cache[427] ?? LoadString(427, 0, 0);
    }
    public static string LookupString494() {
      return cache[428] ?? LoadString(428, 0, 0);
    }
    public static string LookupString495() {
      return cache[429] ?? LoadString(429, 0, 0);
    }
    public static string LookupString496() {
      return cache[430] ?? LoadString(430, 0, 0);
    }
    public static string LookupString497() {
      return cache[431] ?? LoadString(431, 0, 0);
    }
    public static string LookupString498() {
      return cache[432] ?? LoadString(432, 0, 0);
    }
    public static string LookupString499() {
      return cache[433] ?? LoadString(433, 0, 0);
    }
    public static string LookupString500() {
      return cache[434] ?? LoadString(434, 0, 0);
    }
    public static string LookupString501() {
      return cache[435] ?? LoadString(435, 0, 0);
    }
    public static string LookupString502() {
      return cache[436] ?? LoadString(436, 0, 0);
    }
    public static string LookupString503() {
      return cache[437] ?? LoadString(437, 0, 0);
    }
    public static string LookupString504() {
      return cache[438] ?? LoadString(438, 0, 0);
    }
    public static string LookupString505() {
      return cache[439] ?? LoadString(439, 0, 0);
    }
    public static string LookupString506() {
      return cache[440] ?? LoadString(440, 0, 0);
    }
    public static string LookupString507() {
      return cache[441] ?? LoadString(441, 0, 0);
    }
    public static string LookupString508() {
      return cache[442] ?? LoadString(442, 0, 0);
    }
    public static string LookupString509() {
      return cache[443] ?? LoadString(443, 0, 0);
    }
    public static string LookupString510() {
      return cache[444] ?? LoadString(444, 0, 0);
    }
    public static string LookupString511() {
      return cache[445] ?? LoadString(445, 0, 0);
    }
    public static string LookupString512() {
      return cache[446] ?? LoadString(446, 0, 0);
    }
    public static string LookupString513() {
      return cache[447] ?? LoadString(447, 0, 0);
    }
    public static string LookupString514() {
      return cache[448] ?? LoadString(448, 0, 0);
    }
    public static string LookupString515() {
      return cache[449] ?? LoadString(449, 0, 0);
    }
    public static string LookupString516() {
      return cache[450] ?? LoadString(450, 0, 0);
    }
    public static string LookupString517() {
      return cache[451] ?? LoadString(451, 0, 0);
    }
    public static string LookupString518() {
      return cache[452] ?? LoadString(452, 0, 0);
    }
    public static string LookupString519() {
      return cache[453] ?? LoadString(453, 0, 0);
    }
    public static string LookupString520() {
      return cache[454] ?? LoadString(454, 0, 0);
    }
    public static string LookupString521() {
      return cache[455] ?? LoadString(455, 0, 0);
    }
    public static string LookupString522() {
      return cache[456] ?? LoadString(456, 0, 0);
    }
    public static string LookupString523() {
      return cache[457] ?? LoadString(457, 0, 0);
    }
    public static string LookupString524() {
      return cache[458] ?? LoadString(458, 0, 0);
    }
    public static string LookupString525() {
      return cache[459] ?? LoadString(459, 0, 0);
    }
    public static string LookupString526() {
      return cache[460] ?? LoadString(460, 0, 0);
    }
    public static string LookupString527() {
      return cache[461] ?? LoadString(461, 0, 0);
    }
    public static string LookupString528() {
      return cache[462] ?? LoadString(462, 0, 0);
    }
    public static string LookupString529() {
      return cache[463] ?? LoadString(463, 0, 0);
    }
    public static string LookupString530() {
      return cache[464] ?? LoadString(464, 0, 0);
    }
    public static string LookupString531() {
      return cache[465] ?? LoadString(465, 0, 0);
    }
    public static string LookupString532() {
      return cache[466] ?? LoadString(466, 0, 0);
    }
    public static string LookupString533() {
      return cache[467] ?? LoadString(467, 0, 0);
    }
    public static string LookupString534() {
      return cache[468] ?? LoadString(468, 0, 0);
    }
    public static string LookupString535() {
      return cache[469] ?? LoadString(469, 0, 0);
    }
    public static string LookupString536() {
      return cache[470] ?? LoadString(470, 0, 0);
    }
    public static string LookupString537() {
      return cache[471] ?? LoadString(471, 0, 0);
    }
    public static string LookupString538() {
      return cache[472] ?? LoadString(472, 0, 0);
    }
    public static string LookupString539() {
      return cache[473] ?? LoadString(473, 0, 0);
    }
    public static string LookupString540() {
      return cache[474] ?? LoadString(474, 0, 0);
    }
    public static string LookupString541() {
      return cache[475] ?? LoadString(475, 0, 0);
    }
    public static string LookupString542() {
      return cache[476] ?? LoadString(476, 0, 0);
    }
    public static string LookupString543() {
      return cache[477] ?? LoadString(477, 0, 0);
    }
    public static string LookupString544() {
      return cache[478] ?? LoadString(478, 0, 0);
    }
    public static string LookupString545() {
      return cache[479] ?? LoadString(479, 0, 0);
    }
    public static string LookupString546() {
      return cache[480] ?? LoadString(480, 0, 0);
    }
    public static string LookupString547() {
      return cache[481] ?? LoadString(481, 0, 0);
    }
    public static string LookupString548() {
      return cache[482] ?? LoadString(482, 0, 0);
    }
    public static string LookupString549() {
      return cache[483] ?? LoadString(483, 0, 0);
    }
    public static string LookupString550() {
      return cache[484] ?? LoadString(484, 0, 0);
    }
    public static string LookupString551() {
      return cache[485] ?? LoadString(485, 0, 0);
    }
    public static string LookupString552() {
      return cache[486] ?? LoadString(486, 0, 0);
    }
    public static string LookupString553() {
      return cache[487] ?? LoadString(487, 0, 0);
    }
    public static string LookupString554() {
      return cache[488] ?? LoadString(488, 0, 0);
    }
    public static string LookupString566() {
      return cache[489] ?? LoadString(489, 0, 0);
    }
    public static string LookupString603() {
      return cache[490] ?? LoadString(490, 0, 0);
    }
    public static string LookupString604() {
      return cache[491] ?? LoadString(491, 0, 0);
    }
    public static string LookupString621() {
      return cache[492] ?? LoadString(492, 0, 0);
    }
    public static string LookupString635() {
      return cache[493] ?? LoadString(493, 0, 0);
    }
    public static string LookupString661() {
      return cache[494] ?? LoadString(494, 0, 0);
    }
    public static string LookupString664() {
      return cache[495] ?? LoadString(495, 0, 0);
    }
    public static string LookupString665() {
      return cache[496] ?? LoadString(496, 0, 0);
    }
    public static string LookupString677() {
      return cache[497] ?? LoadString(497, 0, 0);
    }
    public static string LookupString698() {
      return cache[498] ?? LoadString(498, 0, 0);
    }
    public static string LookupString722() {
      return cache[499] ?? LoadString(499, 0, 0);
    }
    public static string LookupString75() {
      return cache[500] ?? LoadString(500, 0, 0);
    }
    public static string LookupString76() {
      return cache[501] ?? LoadString(501, 0, 0);
    }
    public static string LookupString78() {
      return cache[502] ?? LoadString(502, 0, 0);
    }
    public static string LookupString80() {
      return cache[503] ?? LoadString(503, 0, 0);
    }
    public static string LookupString81() {
      return cache[504] ?? LoadString(504, 0, 0);
    }
    public static string LookupString863() {
      return cache[505] ?? LoadString(505, 0, 0);
    }
    public static string LookupString864() {
      return cache[506] ?? LoadString(506, 0, 0);
    }
    public static string LookupString865() {
      return cache[507] ?? LoadString(507, 0, 0);
    }
    public static string LookupString866() {
      return cache[508] ?? LoadString(508, 0, 0);
    }
    public static string LookupString877() {
      return cache[509] ?? LoadString(509, 0, 0);
    }
    public static string LookupString878() {
      return cache[510] ?? LoadString(510, 0, 0);
    }
    public static string LookupString879() {
      return cache[511] ?? LoadString(511, 0, 0);
    }
    public static string LookupString880() {
      return cache[512] ?? LoadString(512, 0, 0);
    }
    public static string LookupString881() {
      return cache[513] ?? LoadString(513, 0, 0);
    }
    public static string LookupString882() {
      return cache[514] ?? LoadString(514, 0, 0);
    }
    public static string LookupString892() {
      return cache[515] ?? LoadString(515, 0, 0);
    }
    public static string LookupString893() {
      return cache[516] ?? LoadString(516, 0, 0);
    }
    public static string MemberBusyText() {
      return cache[517] ?? LoadString(517, 0, 0);
    }
    public static string ModeNotSupportedText() {
      return cache[518] ?? LoadString(518, 0, 0);
    }
    public static string MutedBrushKey() {
      return cache[519] ?? LoadString(519, 0, 0);
    }
    public static string NameBindingPath() {
      return cache[520] ?? LoadString(520, 0, 0);
    }
    public static string Newline() {
      return cache[521] ?? LoadString(521, 0, 0);
    }
    public static string NoCharacterSelected() {
      return cache[522] ?? LoadString(522, 0, 0);
    }
    public static string NoClients() {
      return cache[523] ?? LoadString(523, 0, 0);
    }
    public static string NoEligibleRows() {
      return cache[524] ?? LoadString(524, 0, 0);
    }
    public static string NoSect() {
      return cache[525] ?? LoadString(525, 0, 0);
    }
    public static string NoSelectedRows() {
      return cache[526] ?? LoadString(526, 0, 0);
    }
    public static string NoSnapshot() {
      return cache[527] ?? LoadString(527, 0, 0);
    }
    public static string NoTeamMembersText() {
      return cache[528] ?? LoadString(528, 0, 0);
    }
    public static string None() {
      return cache[529] ?? LoadString(529, 0, 0);
    }
    public static string NotInGame() {
      return cache[530] ?? LoadString(530, 0, 0);
    }
    public static string NotSignedIn() {
      return cache[531] ?? LoadString(531, 0, 0);
    }
    public static string OfflineSaved() {
      return cache[532] ?? LoadString(532, 0, 0);
    }
    public static string OfflineSessions() {
      return cache[533] ?? LoadString(533, 0, 0);
    }
    public static string P() {
      return cache[534] ?? LoadString(534, 0, 0);
    }
    public static string PF() {
      return cache[535] ?? LoadString(535, 0, 0);
    }
    public static string PM() {
      return cache[536] ?? LoadString(536, 0, 0);
    }
    public static string PV() {
      return cache[537] ?? LoadString(537, 0, 0);
    }
    public static string PairListKey() {
      return cache[538] ?? LoadString(538, 0, 0);
    }
    public static string PathColumnHeader() {
      return cache[539] ?? LoadString(539, 0, 0);
    }
    public static string PercentFormat() {
      return cache[540] ?? LoadString(540, 0, 0);
    }
    public static string Pf() {
      return cache[541] ?? LoadString(541, 0, 0);
    }
    public static string Pick() {
      return cache[542] ?? LoadString(542, 0, 0);
    }
    public static string Pk() {
      return cache[543] ?? LoadString(543, 0, 0);
    }
    public static string PresetHintOther() {
      return cache[544] ?? LoadString(544, 0, 0);
    }
    public static string PresetHintStandard() {
      return cache[545] ?? LoadString(545, 0, 0);
    }
    public static string PrimaryListKey() {
      return cache[546] ?? LoadString(546, 0, 0);
    }
    public static string ProcessStillPresent() {
      return cache[547] ?? LoadString(547, 0, 0);
    }
    public static string ProfileLocked() {
      return cache[548] ?? LoadString(548, 0, 0);
    }
    public static string ProgressPrefix() {
      return cache[549] ?? LoadString(549, 0, 0);
    }
    public static string Q() {
      return cache[550] ?? LoadString(550, 0, 0);
    }
    public static string Qd() {
      return cache[551] ?? LoadString(551, 0, 0);
    }
    public static string Qf() {
      return cache[552] ?? LoadString(552, 0, 0);
    }
    public static string QualityMode() {
      return cache[553] ?? LoadString(553, 0, 0);
    }
    public static string RB() {
      return cache[554] ?? LoadString(554, 0, 0);
    }
    public static string RC() {
      return cache[555] ?? LoadString(555, 0, 0);
    }
    public static string RD() {
      return cache[556] ?? LoadString(556, 0, 0);
    }
    public static string RE() {
      return cache[557] ?? LoadString(557, 0, 0);
    }
    public static string RF() {
      return cache[558] ?? LoadString(558, 0, 0);
    }
    public static string RG() {
      return cache[559] ?? LoadString(559, 0, 0);
    }
    public static string RH() {
      return cache[560] ?? LoadString(560, 0, 0);
    }
    public static string RI() {
      return cache[561] ?? LoadString(561, 0, 0);
    }
    public static string RJ() {
      return cache[562] ?? LoadString(562, 0, 0);
    }
    public static string RK() {
      return cache[563] ?? LoadString(563, 0, 0);
    }
    public static string RL() {
      return cache[564] ?? LoadString(564, 0, 0);
    }
    public static string RM() {
      return cache[565] ?? LoadString(565, 0, 0);
    }
    public static string RN() {
      return cache[566] ?? LoadString(566, 0, 0);
    }
    public static string RO() {
      return cache[567] ?? LoadString(567, 0, 0);
    }
    public static string RP() {
      return cache[568] ?? LoadString(568, 0, 0);
    }
    public static string RQ() {
      return cache[569] ?? LoadString(569, 0, 0);
    }
    public static string RR() {
      return cache[570] ?? LoadString(570, 0, 0);
    }
    public static string RS() {
      return cache[571] ?? LoadString(571, 0, 0);
    }
    public static string RT() {
      return cache[572] ?? LoadString(572, 0, 0);
    }
    public static string RU() {
      return cache[573] ?? LoadString(573, 0, 0);
    }
    public static string RV() {
      return cache[574] ?? LoadString(574, 0, 0);
    }
    public static string RW() {
      return cache[575] ?? LoadString(575, 0, 0);
    }
    public static string RX() {
      return cache[576] ?? LoadString(576, 0, 0);
    }
    public static string RY() {
      return cache[577] ?? LoadString(577, 0, 0);
    }
    public static string RaceV2Identity() {
      return cache[578] ?? LoadString(578, 0, 0);
    }
    public static string Rc() {
      return cache[579] ?? LoadString(579, 0, 0);
    }
    public static string Rd() {
      return cache[580] ?? LoadString(580, 0, 0);
    }
    public static string Re() {
      return cache[581] ?? LoadString(581, 0, 0);
    }
    public static string ReadyCommand() {
      return cache[582] ?? LoadString(582, 0, 0);
    }
    public static string ReadyStatus() {
      return cache[583] ?? LoadString(583, 0, 0);
    }
    public static string ReauthRequired() {
      return cache[584] ?? LoadString(584, 0, 0);
    }
    public static string ReauthRequiredCode() {
      return cache[585] ?? LoadString(585, 0, 0);
    }
    public static string ReceiptPendingText() {
      return cache[586] ?? LoadString(586, 0, 0);
    }
    public static string ReloginFailed() {
      return cache[587] ?? LoadString(587, 0, 0);
    }
    public static string ReloginResumed() {
      return cache[588] ?? LoadString(588, 0, 0);
    }
    public static string ReloginScheduled() {
      return cache[589] ?? LoadString(589, 0, 0);
    }
    public static string ReloginTimedOut() {
      return cache[590] ?? LoadString(590, 0, 0);
    }
    public static string RemoveGlyph() {
      return cache[591] ?? LoadString(591, 0, 0);
    }
    public static string RemoveImage() {
      return cache[592] ?? LoadString(592, 0, 0);
    }
    public static string RemoveImageTemplate() {
      return cache[593] ?? LoadString(593, 0, 0);
    }
    public static string RemoveLabel() {
      return cache[594] ?? LoadString(594, 0, 0);
    }
    public static string RemoveTip() {
      return cache[595] ?? LoadString(595, 0, 0);
    }
    public static string RestartCancelled() {
      return cache[596] ?? LoadString(596, 0, 0);
    }
    public static string RestartFailedSeparator() {
      return cache[597] ?? LoadString(597, 0, 0);
    }
    public static string RestartLimitPrefix() {
      return cache[598] ?? LoadString(598, 0, 0);
    }
    public static string RestartLimitSuffix() {
      return cache[599] ?? LoadString(599, 0, 0);
    }
    public static string RestartUnavailable() {
      return cache[600] ?? LoadString(600, 0, 0);
    }
    public static string RestartedSeparator() {
      return cache[601] ?? LoadString(601, 0, 0);
    }
    public static string RestartingAttemptText() {
      return cache[602] ?? LoadString(602, 0, 0);
    }
    public static string RestartingNote() {
      return cache[603] ?? LoadString(603, 0, 0);
    }
    public static string RestartingPrefix() {
      return cache[604] ?? LoadString(604, 0, 0);
    }
    public static string RestartingSuffix() {
      return cache[605] ?? LoadString(605, 0, 0);
    }
    public static string RestoringSessions() {
      return cache[606] ?? LoadString(606, 0, 0);
    }
    public static string RetryableLoginCode() {
      return cache[607] ?? LoadString(607, 0, 0);
    }
    public static string RetryingLogin() {
      return cache[608] ?? LoadString(608, 0, 0);
    }
    public static string Rf() {
      return cache[609] ?? LoadString(609, 0, 0);
    }
    public static string Rg() {
      return cache[610] ?? LoadString(610, 0, 0);
    }
    public static string Rh() {
      return cache[611] ?? LoadString(611, 0, 0);
    }
    public static string Ri() {
      return cache[612] ?? LoadString(612, 0, 0);
    }
    public static string Rj() {
      return cache[613] ?? LoadString(613, 0, 0);
    }
    public static string Rk() {
      return cache[614] ?? LoadString(614, 0, 0);
    }
    public static string Rl() {
      return cache[615] ?? LoadString(615, 0, 0);
    }
    public static string Rm() {
      return cache[616] ?? LoadString(616, 0, 0);
    }
    public static string Ro() {
      return cache[617] ?? LoadString(617, 0, 0);
    }
    public static string Rp() {
      return cache[618] ?? LoadString(618, 0, 0);
    }
    public static string Rq() {
      return cache[619] ?? LoadString(619, 0, 0);
    }
    public static string Rr() {
      return cache[620] ?? LoadString(620, 0, 0);
    }
    public static string Rs() {
      return cache[621] ?? LoadString(621, 0, 0);
    }
    public static string Rt() {
      return cache[622] ?? LoadString(622, 0, 0);
    }
    public static string Ru() {
      return cache[623] ?? LoadString(623, 0, 0);
    }
    public static string RunSelectedLabel() {
      return cache[624] ?? LoadString(624, 0, 0);
    }
    public static string Rv() {
      return cache[625] ?? LoadString(625, 0, 0);
    }
    public static string Rw() {
      return cache[626] ?? LoadString(626, 0, 0);
    }
    public static string Rx() {
      return cache[627] ?? LoadString(627, 0, 0);
    }
    public static string S() {
      return cache[628] ?? LoadString(628, 0, 0);
    }
    public static string SF() {
      return cache[629] ?? LoadString(629, 0, 0);
    }
    public static string SG() {
      return cache[630] ?? LoadString(630, 0, 0);
    }
    public static string SH() {
      return cache[631] ?? LoadString(631, 0, 0);
    }
    public static string SI() {
      return cache[632] ?? LoadString(632, 0, 0);
    }
    public static string SJ() {
      return cache[633] ?? LoadString(633, 0, 0);
    }
    public static string SO() {
      return cache[634] ?? LoadString(634, 0, 0);
    }
    public static string SP() {
      return cache[635] ?? LoadString(635, 0, 0);
    }
    public static string ScheduleAlreadyRunText() {
      return cache[636] ?? LoadString(636, 0, 0);
    }
    public static string ScheduleDoneText() {
      return cache[637] ?? LoadString(637, 0, 0);
    }
    public static string ScheduleErrorPrefix() {
      return cache[638] ?? LoadString(638, 0, 0);
    }
    public static string ScheduleFilter() {
      return cache[639] ?? LoadString(639, 0, 0);
    }
    public static string ScheduleLimitWarning() {
      return cache[640] ?? LoadString(640, 0, 0);
    }
    public static string ScheduleResultSeparator() {
      return cache[641] ?? LoadString(641, 0, 0);
    }
    public static string ScheduleSkippedText() {
      return cache[642] ?? LoadString(642, 0, 0);
    }
    public static string ScheduleStartingText() {
      return cache[643] ?? LoadString(643, 0, 0);
    }
    public static string ScheduleTitle() {
      return cache[644] ?? LoadString(644, 0, 0);
    }
    public static string ScheduleUnsupportedSuffix() {
      return cache[645] ?? LoadString(645, 0, 0);
    }
    public static string ScheduleWarningTitle() {
      return cache[646] ?? LoadString(646, 0, 0);
    }
    public static string SecondaryListKey() {
      return cache[647] ?? LoadString(647, 0, 0);
    }
    public static string SectChatLogPrefix() {
      return cache[648] ?? LoadString(648, 0, 0);
    }
    public static string SectKeyword() {
      return cache[649] ?? LoadString(649, 0, 0);
    }
    public static string SectKeywordAlt() {
      return cache[650] ?? LoadString(650, 0, 0);
    }
    public static string SectLogPrefix() {
      return cache[651] ?? LoadString(651, 0, 0);
    }
    public static string SectLogSuffix() {
      return cache[652] ?? LoadString(652, 0, 0);
    }
    public static string SectPrefix() {
      return cache[653] ?? LoadString(653, 0, 0);
    }
    public static string SectSuffix() {
      return cache[654] ?? LoadString(654, 0, 0);
    }
    public static string SectTimeFormat() {
      return cache[655] ?? LoadString(655, 0, 0);
    }
    public static string SectTimePrefix() {
      return cache[656] ?? LoadString(656, 0, 0);
    }
    public static string SectionStyleKey() {
      return cache[657] ?? LoadString(657, 0, 0);
    }
    public static string SensorCounterPath() {
      return cache[658] ?? LoadString(658, 0, 0);
    }
    public static string SentenceEnd() {
      return cache[659] ?? LoadString(659, 0, 0);
    }
    public static string Separator() {
      return cache[660] ?? LoadString(660, 0, 0);
    }
    public static string SeparatorLabel() {
      return cache[661] ?? LoadString(661, 0, 0);
    }
    public static string SeparatorMarker() {
      return cache[662] ?? LoadString(662, 0, 0);
    }
    public static string ServerMenuLabel() {
      return cache[663] ?? LoadString(663, 0, 0);
    }
    public static string ServerName1() {
      return cache[664] ?? LoadString(664, 0, 0);
    }
    public static string ServerName2() {
      return cache[665] ?? LoadString(665, 0, 0);
    }
    public static string ServerName3() {
      return cache[666] ?? LoadString(666, 0, 0);
    }
    public static string ServerName4() {
      return cache[667] ?? LoadString(667, 0, 0);
    }
    public static string ServerName5() {
      return cache[668] ?? LoadString(668, 0, 0);
    }
    public static string ServerName6() {
      return cache[669] ?? LoadString(669, 0, 0);
    }
    public static string ServerTip() {
      return cache[670] ?? LoadString(670, 0, 0);
    }
    public static string SessionExpired() {
      return cache[671] ?? LoadString(671, 0, 0);
    }
    public static string SettingsDescription() {
      return cache[672] ?? LoadString(672, 0, 0);
    }
    public static string SettingsTitle() {
      return cache[673] ?? LoadString(673, 0, 0);
    }
    public static string Sf() {
      return cache[674] ?? LoadString(674, 0, 0);
    }
    public static string Sg() {
      return cache[675] ?? LoadString(675, 0, 0);
    }
    public static string SignedIn() {
      return cache[676] ?? LoadString(676, 0, 0);
    }
    public static string SigningIn() {
      return cache[677] ?? LoadString(677, 0, 0);
    }
    public static string SkillIconErrorPrefix() {
      return cache[678] ?? LoadString(678, 0, 0);
    }
    public static string SlotLabel() {
      return cache[679] ?? LoadString(679, 0, 0);
    }
    public static string So() {
      return cache[680] ?? LoadString(680, 0, 0);
    }
    public static string StartFailedPrefix() {
      return cache[681] ?? LoadString(681, 0, 0);
    }
    public static string StartFailedSuffix() {
      return cache[682] ?? LoadString(682, 0, 0);
    }
    public static string StartedPrefix() {
      return cache[683] ?? LoadString(683, 0, 0);
    }
    public static string StopAction() {
      return cache[684] ?? LoadString(684, 0, 0);
    }
    public static string StopLabel() {
      return cache[685] ?? LoadString(685, 0, 0);
    }
    public static string StopTip() {
      return cache[686] ?? LoadString(686, 0, 0);
    }
    public static string StoppedNote() {
      return cache[687] ?? LoadString(687, 0, 0);
    }
    public static string SyncAllLabel() {
      return cache[688] ?? LoadString(688, 0, 0);
    }
    public static string SyncAllTip() {
      return cache[689] ?? LoadString(689, 0, 0);
    }
    public static string SyncSelectedLabel() {
      return cache[690] ?? LoadString(690, 0, 0);
    }
    public static string SyncSelectedTip() {
      return cache[691] ?? LoadString(691, 0, 0);
    }
    public static string TA() {
      return cache[692] ?? LoadString(692, 0, 0);
    }
    public static string TH() {
      return cache[693] ?? LoadString(693, 0, 0);
    }
    public static string TeamConflictText() {
      return cache[694] ?? LoadString(694, 0, 0);
    }
    public static string TeamKeySeparator() {
      return cache[695] ?? LoadString(695, 0, 0);
    }
    public static string TextBrushKey() {
      return cache[696] ?? LoadString(696, 0, 0);
    }
    public static string TimeFormat() {
      return cache[697] ?? LoadString(697, 0, 0);
    }
    public static string TipChannel() {
      return cache[698] ?? LoadString(698, 0, 0);
    }
    public static string TipLogPrefix() {
      return cache[699] ?? LoadString(699, 0, 0);
    }
    public static string TitleDragTrace() {
      return cache[700] ?? LoadString(700, 0, 0);
    }
    public static string TitleNoticePrefix() {
      return cache[701] ?? LoadString(701, 0, 0);
    }
    public static string TitleNoticeSeparator() {
      return cache[702] ?? LoadString(702, 0, 0);
    }
    public static string TitleNoticeSuffix() {
      return cache[703] ?? LoadString(703, 0, 0);
    }
    public static string TitlePrefix() {
      return cache[704] ?? LoadString(704, 0, 0);
    }
    public static string TitleSeparator() {
      return cache[705] ?? LoadString(705, 0, 0);
    }
    public static string TitleVersionSeparator() {
      return cache[706] ?? LoadString(706, 0, 0);
    }
    public static string ToggleSettingKey() {
      return cache[707] ?? LoadString(707, 0, 0);
    }
    public static string TotalColumnHeader() {
      return cache[708] ?? LoadString(708, 0, 0);
    }
    public static string TradeChannel1() {
      return cache[709] ?? LoadString(709, 0, 0);
    }
    public static string TradeChannel2() {
      return cache[710] ?? LoadString(710, 0, 0);
    }
    public static string TradeChannel3() {
      return cache[711] ?? LoadString(711, 0, 0);
    }
    public static string TwoDigitFormat() {
      return cache[712] ?? LoadString(712, 0, 0);
    }
    public static string UA() {
      return cache[713] ?? LoadString(713, 0, 0);
    }
    public static string UB() {
      return cache[714] ?? LoadString(714, 0, 0);
    }
    public static string UC() {
      return cache[715] ?? LoadString(715, 0, 0);
    }
    public static string Ua() {
      return cache[716] ?? LoadString(716, 0, 0);
    }
    public static string Ub() {
      return cache[717] ?? LoadString(717, 0, 0);
    }
    public static string UnauthorizedClientStopped() {
      return cache[718] ?? LoadString(718, 0, 0);
    }
    public static string Unknown() {
      return cache[719] ?? LoadString(719, 0, 0);
    }
    public static string UnknownValue() {
      return cache[720] ?? LoadString(720, 0, 0);
    }
    public static string UpdateMenuLabel() {
      return cache[721] ?? LoadString(721, 0, 0);
    }
    public static string UpdateMenuTip() {
      return cache[722] ?? LoadString(722, 0, 0);
    }
    public static string VA() {
      return cache[723] ?? LoadString(723, 0, 0);
    }
    public static string VB() {
      return cache[724] ?? LoadString(724, 0, 0);
    }
    public static string VC() {
      return cache[725] ?? LoadString(725, 0, 0);
    }
    public static string VD() {
      return cache[726] ?? LoadString(726, 0, 0);
    }
    public static string VE() {
      return cache[727] ?? LoadString(727, 0, 0);
    }
    public static string VF() {
      return cache[728] ?? LoadString(728, 0, 0);
    }
    public static string VG() {
      return cache[729] ?? LoadString(729, 0, 0);
    }
    public static string VH() {
      return cache[730] ?? LoadString(730, 0, 0);
    }
    public static string VI() {
      return cache[731] ?? LoadString(731, 0, 0);
    }
    public static string VJ() {
      return cache[732] ?? LoadString(732, 0, 0);
    }
    public static string VK() {
      return cache[733] ?? LoadString(733, 0, 0);
    }
    public static string VL() {
      return cache[734] ?? LoadString(734, 0, 0);
    }
    public static string VM() {
      return cache[735] ?? LoadString(735, 0, 0);
    }
    public static string VN() {
      return cache[736] ?? LoadString(736, 0, 0);
    }
    public static string VO() {
      return cache[737] ?? LoadString(737, 0, 0);
    }
    public static string VP() {
      return cache[738] ?? LoadString(738, 0, 0);
    }
    public static string VQ() {
      return cache[739] ?? LoadString(739, 0, 0);
    }
    public static string VR() {
      return cache[740] ?? LoadString(740, 0, 0);
    }
    public static string VS() {
      return cache[741] ?? LoadString(741, 0, 0);
    }
    public static string VT() {
      return cache[742] ?? LoadString(742, 0, 0);
    }
    public static string VU() {
      return cache[743] ?? LoadString(743, 0, 0);
    }
    public static string VV() {
      return cache[744] ?? LoadString(744, 0, 0);
    }
    public static string VW() {
      return cache[745] ?? LoadString(745, 0, 0);
    }
    public static string VX() {
      return cache[746] ?? LoadString(746, 0, 0);
    }
    public static string VY() {
      return cache[747] ?? LoadString(747, 0, 0);
    }
    public static string VZ() {
      return cache[748] ?? LoadString(748, 0, 0);
    }
    public static string Va() {
      return cache[749] ?? LoadString(749, 0, 0);
    }
    public static string ValueBindingPath() {
      return cache[750] ?? LoadString(750, 0, 0);
    }
    public static string ValueColumnHeader() {
      return cache[751] ?? LoadString(751, 0, 0);
    }
    public static string ValueFormat() {
      return cache[752] ?? LoadString(752, 0, 0);
    }
    public static string Vb() {
      return cache[753] ?? LoadString(753, 0, 0);
    }
    public static string Vc() {
      return cache[754] ?? LoadString(754, 0, 0);
    }
    public static string Vd() {
      return cache[755] ?? LoadString(755, 0, 0);
    }
    public static string Ve() {
      return cache[756] ?? LoadString(756, 0, 0);
    }
    public static string Vf() {
      return cache[757] ?? LoadString(757, 0, 0);
    }
    public static string Vg() {
      return cache[758] ?? LoadString(758, 0, 0);
    }
    public static string Vh() {
      return cache[759] ?? LoadString(759, 0, 0);
    }
    public static string Vi() {
      return cache[760] ?? LoadString(760, 0, 0);
    }
    public static string Vj() {
      return cache[761] ?? LoadString(761, 0, 0);
    }
    public static string Vk() {
      return cache[762] ?? LoadString(762, 0, 0);
    }
    public static string Vl() {
      return cache[763] ?? LoadString(763, 0, 0);
    }
    public static string Vm() {
      return cache[764] ?? LoadString(764, 0, 0);
    }
    public static string Vn() {
      return cache[765] ?? LoadString(765, 0, 0);
    }
    public static string Vo() {
      return cache[766] ?? LoadString(766, 0, 0);
    }
    public static string Vp() {
      return cache[767] ?? LoadString(767, 0, 0);
    }
    public static string Vq() {
      return cache[768] ?? LoadString(768, 0, 0);
    }
    public static string Vr() {
      return cache[769] ?? LoadString(769, 0, 0);
    }
    public static string Vs() {
      return cache[770] ?? LoadString(770, 0, 0);
    }
    public static string Vt() {
      return cache[771] ?? LoadString(771, 0, 0);
    }
    public static string Vu() {
      return cache[772] ?? LoadString(772, 0, 0);
    }
    public static string Vv() {
      return cache[773] ?? LoadString(773, 0, 0);
    }
    public static string Vw() {
      return cache[774] ?? LoadString(774, 0, 0);
    }
    public static string Vx() {
      return cache[775] ?? LoadString(775, 0, 0);
    }
    public static string Vy() {
      return cache[776] ?? LoadString(776, 0, 0);
    }
    public static string Vz() {
      return cache[777] ?? LoadString(777, 0, 0);
    }
    public static string WaitingForCharacter() {
      return cache[778] ?? LoadString(778, 0, 0);
    }
    public static string WaitingForMembersText() {
      return cache[779] ?? LoadString(779, 0, 0);
    }
    public static string aN() {
      return cache[780] ?? LoadString(780, 0, 0);
    }
    public static string aY() {
      return cache[781] ?? LoadString(781, 0, 0);
    }
    public static string aa() {
      return cache[782] ?? LoadString(782, 0, 0);
    }
    public static string bK() {
      return cache[783] ?? LoadString(783, 0, 0);
    }
    public static string bk() {
      return cache[784] ?? LoadString(784, 0, 0);
    }
    public static string jV() {
      return cache[785] ?? LoadString(785, 0, 0);
    }
    public static string jg() {
      return cache[786] ?? LoadString(786, 0, 0);
    }
    public static string ku() {
      return cache[787] ?? LoadString(787, 0, 0);
    }
    public static string mU() {
      return cache[788] ?? LoadString(788, 0, 0);
    }
    public static string mW() {
      return cache[789] ?? LoadString(789, 0, 0);
    }
    public static string mY() {
      return cache[790] ?? LoadString(790, 0, 0);
    }
    public static string mu() {
      return cache[791] ?? LoadString(791, 0, 0);
    }
    public static string mv() {
      return cache[792] ?? LoadString(792, 0, 0);
    }
    public static string mw() {
      return cache[793] ?? LoadString(793, 0, 0);
    }
    public static string mx() {
      return cache[794] ?? LoadString(794, 0, 0);
    }
    public static string pZ() {
      return cache[795] ?? LoadString(795, 0, 0);
    }
    public static string pq() {
      return cache[796] ?? LoadString(796, 0, 0);
    }
    public static string ps() {
      return cache[797] ?? LoadString(797, 0, 0);
    }
    public static string py() {
      return cache[798] ?? LoadString(798, 0, 0);
    }
    public static string pz() {
      return cache[799] ?? LoadString(799, 0, 0);
    }
    public static string q() {
      return cache[800] ?? LoadString(800, 0, 0);
    }
    public static string qO() {
      return cache[801] ?? LoadString(801, 0, 0);
    }
    public static string qP() {
      return cache[802] ?? LoadString(802, 0, 0);
    }
    public static string qQ() {
      return cache[803] ?? LoadString(803, 0, 0);
    }
    public static string qR() {
      return cache[804] ?? LoadString(804, 0, 0);
    }
    public static string qS() {
      return cache[805] ?? LoadString(805, 0, 0);
    }
    public static string qT() {
      return cache[806] ?? LoadString(806, 0, 0);
    }
    public static string qn() {
      return cache[807] ?? LoadString(807, 0, 0);
    }
    public static string qo() {
      return cache[808] ?? LoadString(808, 0, 0);
    }
    public static string qp() {
      return cache[809] ?? LoadString(809, 0, 0);
    }
    public static string qq() {
      return cache[810] ?? LoadString(810, 0, 0);
    }
    public static string qr() {
      return cache[811] ?? LoadString(811, 0, 0);
    }
    public static string qs() {
      return cache[812] ?? LoadString(812, 0, 0);
    }
    public static string qt() {
      return cache[813] ?? LoadString(813, 0, 0);
    }
    public static string rJ() {
      return cache[814] ?? LoadString(814, 0, 0);
    }
    public static string rK() {
      return cache[815] ?? LoadString(815, 0, 0);
    }
    public static string rL() {
      return cache[816] ?? LoadString(816, 0, 0);
    }
    public static string rM() {
      return cache[817] ?? LoadString(817, 0, 0);
    }
    public static string rN() {
      return cache[818] ?? LoadString(818, 0, 0);
    }
    public static string rX() {
      return cache[819] ?? LoadString(819, 0, 0);
    }
    public static string rd() {
      return cache[820] ?? LoadString(820, 0, 0);
    }
    public static string ri() {
      return cache[821] ?? LoadString(821, 0, 0);
    }
    public static string rj() {
      return cache[822] ?? LoadString(822, 0, 0);
    }
    public static string rk() {
      return cache[823] ?? LoadString(823, 0, 0);
    }
    public static string rl() {
      return cache[824] ?? LoadString(824, 0, 0);
    }
    public static string rm() {
      return cache[825] ?? LoadString(825, 0, 0);
    }
    public static string rn() {
      return cache[826] ?? LoadString(826, 0, 0);
    }
    public static string sS() {
      return cache[827] ?? LoadString(827, 0, 0);
    }
    public static string sT() {
      return cache[828] ?? LoadString(828, 0, 0);
    }
    public static string sU() {
      return cache[829] ?? LoadString(829, 0, 0);
    }
    public static string sV() {
      return cache[830] ?? LoadString(830, 0, 0);
    }
    public static string sW() {
      return cache[831] ?? LoadString(831, 0, 0);
    }
    public static string sX() {
      return cache[832] ?? LoadString(832, 0, 0);
    }
    public static string sY() {
      return cache[833] ?? LoadString(833, 0, 0);
    }
    public static string sZ() {
      return cache[834] ?? LoadString(834, 0, 0);
    }
    public static string sr() {
      return cache[835] ?? LoadString(835, 0, 0);
    }
    public static string ss() {
      return cache[836] ?? LoadString(836, 0, 0);
    }
    public static string st() {
      return cache[837] ?? LoadString(837, 0, 0);
    }
    public static string su() {
      return cache[838] ?? LoadString(838, 0, 0);
    }
    public static string sv() {
      return cache[839] ?? LoadString(839, 0, 0);
    }
    public static string sw() {
      return cache[840] ?? LoadString(840, 0, 0);
    }
    public static string sx() {
      return cache[841] ?? LoadString(841, 0, 0);
    }
    public static string sy() {
      return cache[842] ?? LoadString(842, 0, 0);
    }
    public static string sz() {
      return cache[843] ?? LoadString(843, 0, 0);
    }
    public static string tS() {
      return cache[844] ?? LoadString(844, 0, 0);
    }
    public static string tT() {
      return cache[845] ?? LoadString(845, 0, 0);
    }
    public static string tU() {
      return cache[846] ?? LoadString(846, 0, 0);
    }
    public static string tV() {
      return cache[847] ?? LoadString(847, 0, 0);
    }
    public static string tW() {
      return cache[848] ?? LoadString(848, 0, 0);
    }
    public static string tX() {
      return cache[849] ?? LoadString(849, 0, 0);
    }
    public static string tY() {
      return cache[850] ?? LoadString(850, 0, 0);
    }
    public static string tZ() {
      return cache[851] ?? LoadString(851, 0, 0);
    }
    public static string ts() {
      return cache[852] ?? LoadString(852, 0, 0);
    }
    public static string tt() {
      return cache[853] ?? LoadString(853, 0, 0);
    }
    public static string tu() {
      return cache[854] ?? LoadString(854, 0, 0);
    }
    public static string tv() {
      return cache[855] ?? LoadString(855, 0, 0);
    }
    public static string tw() {
      return cache[856] ?? LoadString(856, 0, 0);
    }
    public static string tx() {
      return cache[857] ?? LoadString(857, 0, 0);
    }
    public static string ty() {
      return cache[858] ?? LoadString(858, 0, 0);
    }
    public static string tz() {
      return cache[859] ?? LoadString(859, 0, 0);
    }
    public static string uU() {
      return cache[860] ?? LoadString(860, 0, 0);
    }
    public static string uV() {
      return cache[861] ?? LoadString(861, 0, 0);
    }
    public static string uW() {
      return cache[862] ?? LoadString(862, 0, 0);
    }
    public static string uX() {
      return cache[863] ?? LoadString(863, 0, 0);
    }
    public static string uY() {
      return cache[864] ?? LoadString(864, 0, 0);
    }
    public static string uZ() {
      return cache[865] ?? LoadString(865, 0, 0);
    }
    public static string uu() {
      return cache[866] ?? LoadString(866, 0, 0);
    }
    public static string uv() {
      return cache[867] ?? LoadString(867, 0, 0);
    }
    public static string uw() {
      return cache[868] ?? LoadString(868, 0, 0);
    }
    public static string ux() {
      return cache[869] ?? LoadString(869, 0, 0);
    }
    public static string uy() {
      return cache[870] ?? LoadString(870, 0, 0);
    }
    public static string uz() {
      return cache[871] ?? LoadString(871, 0, 0);
    }
    public static string vA() {
      return cache[872] ?? LoadString(872, 0, 0);
    }
    public static string vB() {
      return cache[873] ?? LoadString(873, 0, 0);
    }
    public static string vC() {
      return cache[874] ?? LoadString(874, 0, 0);
    }
    public static string vD() {
      return cache[875] ?? LoadString(875, 0, 0);
    }
    public static string vE() {
      return cache[876] ?? LoadString(876, 0, 0);
    }
    public static string vF() {
      return cache[877] ?? LoadString(877, 0, 0);
    }
    public static string vG() {
      return cache[878] ?? LoadString(878, 0, 0);
    }
    public static string vH() {
      return cache[879] ?? LoadString(879, 0, 0);
    }
    public static string va() {
      return cache[880] ?? LoadString(880, 0, 0);
    }
    public static string vb() {
      return cache[881] ?? LoadString(881, 0, 0);
    }
    public static string vd() {
      return cache[882] ?? LoadString(882, 0, 0);
    }
    public static string ve() {
      return cache[883] ?? LoadString(883, 0, 0);
    }
    public static string vf() {
      return cache[884] ?? LoadString(884, 0, 0);
    }
    public static string vg() {
      return cache[885] ?? LoadString(885, 0, 0);
    }
    public static string GraphRestartConfirm() {
      return cache[886] ?? LoadString(886, 0, 0);
    }
    public static string ThiefCommand() {
      return cache[887] ?? LoadString(887, 0, 0);
    }
    public static string ThiefPath() {
      return cache[888] ?? LoadString(888, 0, 0);
    }
    public static string PkMenuLabel() {
      return cache[889] ?? LoadString(889, 0, 0);
    }
    public static string PkPeaceLabel() {
      return cache[890] ?? LoadString(890, 0, 0);
    }
}
}

namespace Resources
{
internal class StringTable : FenriNor.App.Localization.MenuText { }
}

namespace Messages
{
internal class StringTable : FenriNor.App.Localization.MenuText { }
}
