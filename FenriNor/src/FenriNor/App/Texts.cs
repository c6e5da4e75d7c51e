/*
 * Holds the fixed Vietnamese UI strings for the auto-schedule card as read-only static properties,
 * so every caller receives the same literal on each read. The texts cover the card title and tips,
 * table headers, edit hints, add and delete feedback, and load or storage errors.
 * ScheduleDeletedPrefix and ScheduleDeletedSuffix are meant to surround a count. ScheduleIdFormat
 * holds a format specifier rather than text shown to the user.
 */
namespace FenriNor.App;

/// <summary>UI texts of the auto-schedule card.</summary>
internal static class Texts
{
    /// <summary>
    /// Expression-bodied properties return the same literal on every read and cannot be changed by
    /// callers.
    /// </summary>
    public static string Add => "Thêm";
    public static string AutoSchedule => "Lịch tự động";
    public static string AutoScheduleTip => "Tự chạy việc theo giờ đã đặt cho từng đội.";
    public static string AutoScheduleEnabledTip => "Bật hoặc tắt lịch của đội này.";
    public static string AutoScheduleHint => "Sửa trực tiếp trong bảng; chuột phải để xóa.";
    public static string ScheduleActionsHeader => "Việc";
    public static string ScheduleActionsHeaderTip => "Việc chạy vào giờ đã đặt.";
    public static string ScheduleActionsEditHint => "Chọn việc";
    public static string ScheduleAddTip => "Thêm mục này vào lịch của đội.";
    public static string ScheduleDelete => "Xóa";
    /// <summary>
    /// The trailing space here and the leading space in ScheduleDeletedSuffix keep the count apart
    /// from the words when the three are joined.
    /// </summary>
    public static string ScheduleDeletedPrefix => "Đã xóa ";
    public static string ScheduleDeletedSuffix => " mục.";
    /// <summary>
    /// "N" is a format specifier, not wording, so it must stay as it is if the other texts are
    /// translated.
    /// </summary>
    public static string ScheduleIdFormat => "N";
    public static string ScheduleLoadPrefix => "Không đọc được lịch tự động: ";
    public static string ScheduleNeedTeam => "Đội chưa có thành viên.";
    public static string ScheduleNewEvent => "Mục mới";
    public static string ScheduleNewEventTip => "Chọn giờ và việc rồi bấm Thêm.";
    public static string ScheduleRowSaved => "Đã lưu thay đổi.";
    public static string ScheduleSaveSupported => "Đã thêm vào lịch.";
    public static string ScheduleSaveUnsupported => "Đã thêm vào lịch, nhưng việc này chưa được hỗ trợ.";
    public static string ScheduleSelectTeam => "Hãy chọn một đội.";
    public static string ScheduleStorageMissing => "Chưa có tệp lịch; lịch cũ trong thư mục nháp không được dùng.";
    public static string ScheduleTeam => "Đội";
    public static string ScheduleTeamTip => "Đội theo trưởng nhóm trong danh sách thành viên.";
    public static string ScheduleTime => "Giờ";
    public static string ScheduleTimeHeaderTip => "Giờ chạy (HH:mm).";
    public static string ScheduleTimeTip => "Nhập giờ dạng HH:mm.";
    public static string ScheduleUnavailable => "Không dùng được lịch tự động: lỗi đọc tệp lịch.";
    public static string ScheduleUnknownAction => "Việc hoặc chế độ không hợp lệ.";
}
