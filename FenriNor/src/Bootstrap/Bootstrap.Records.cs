using System.Collections.Generic;

namespace Bootstrap;

// Records of the row export (MainWindow.xaml.cs) and the window self-test report (MainWindow.WindowEvents.cs);
// the property names are the ones the JSON output carries.
internal sealed record SessionSnapshot<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14, T15, T16, T17, T18, T19, T20, T21, T22, T23>(
    T1 Item1, T2 Item2, T3 Item3, T4 Item4, T5 Item5, T6 Item6, T7 Item7, T8 Item8, T9 Item9, T10 Item10, T11 Item11, T12 Item12,
    T13 Item13, T14 Item14, T15 Item15, T16 Item16, T17 Item17, T18 Item18, T19 Item19, T20 Item20, T21 Mission, T22 State, T23 Settings);
internal sealed record MissionEnvelope<T1, T2, T3, T4, T5, T6>(T1 Item1, T2 Item2, T3 Item3, T4 Item4, T5 Item5, T6 Item6);
internal sealed record StateSnapshot<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14, T15, T16, T17, T18, T19, T20, T21, T22, T23, T24, T25, T26, T27, T28, T29, T30>(
    T1 Item1, T2 Item2, T3 Item3, T4 Item4, T5 Item5, T6 Item6, T7 Item7, T8 Item8, T9 Item9, T10 Item10, T11 Item11, T12 Item12,
    T13 Team, T14 Item14, T15 Graphics, T16 Objects, T17 Enemies, T18 Item18, T19 Item19, T20 Item20, T21 Pets, T22 Entities,
    T23 Item23, T24 Item24, T25 Dialog, T26 Social, T27 Box, T28 Enrollments, T29 Item29, T30 Item30);
internal sealed record SceneObjectKey<T1, T2, T3>(T1 Item1, T2 Item2, T3 Item3);
internal sealed record EnemyRecord<T1, T2, T3, T4, T5, T6>(T1 Item1, T2 Item2, T3 Item3, T4 Item4, T5 Item5, T6 Item6);
internal sealed record EntityRecord<T1, T2, T3, T4, T5, T6>(T1 Item1, T2 Item2, T3 Item3, T4 Item4, T5 Item5, T6 Item6);
internal sealed record TransactionReceipt<T1, T2, T3, T4>(T1 Receipt, T2 Target, T3 State, T4 Options);
internal sealed record ScriptStep<T1, T2, T3, T4>(T1 Item1, T2 Item2, T3 Item3, T4 Item4);
internal sealed record ReceiptRecord<T1, T2, T3>(T1 Receipt, T2 Info, T3 Text);
internal sealed record EnrollmentRecord<T1, T2, T3, T4, T5>(T1 Item1, T2 Item2, T3 Item3, T4 Item4, T5 Item5);
internal sealed record ReleaseSyncSnapshot<T1, T2, T3, T4, T5, T6, T7>(T1 ExportedAt, T2 Version, T3 Sequence, T4 SessionId, T5 SessionTag, T6 Accounts, T7 Rows);
internal sealed record AccountAuthorization<T1, T2>(T1 Account, T2 Item2);
internal sealed record StatusReport<T1, T2, T3, T4>(T1 Status, T2 Item2, T3 Stages, T4 Item4);
internal sealed record StatusErrorReport<T1, T2, T3, T4>(T1 Status, T2 Error, T3 Item3, T4 Stages);
internal sealed record StageError<T1, T2>(T1 Stage, T2 Errors);
