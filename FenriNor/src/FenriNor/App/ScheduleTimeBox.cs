/*
 * Text box for an hour:minute value whose text keeps one colon through every edit. Typed text,
 * pastes and cuts go through TryInsertText or DeleteCharacter, which rebuild the whole text and
 * place the caret through SetText. The editing flag chooses between reflowing digits around the
 * colon and splicing at the caret, and IsPartialTime bounds accepted edits. Normalize works apart
 * from the editor and pads a complete value to two-digit fields.
 */
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace FenriNor.App;

/// <summary>Hour/minute editor with slot-directed insertion, rejected invalid edits and time clipboard.</summary>
public sealed class ScheduleTimeBox : TextBox
{
    /// <summary>
    /// False reflows all digits so that, once there are three or more, the last two are minutes;
    /// true splices at the caret beside a fixed colon.
    /// </summary>
    bool editing;

    public ScheduleTimeBox()
    {
        Text = ":";
        MaxLength = 5;
        AllowDrop = false;
        // Only Unicode text is tried and the built-in paste is always cancelled, so a rejected
        // clip changes nothing.
        DataObject.AddPastingHandler(this, (_, e) =>
        {
            if (e.DataObject.GetDataPresent(DataFormats.UnicodeText) &&
                e.DataObject.GetData(DataFormats.UnicodeText) is string clip)
                TryInsertText(clip);
            e.CancelCommand();
        });
        // Deleting through DeleteCharacter keeps the colon; the command is disabled when nothing
        // is selected.
        CommandBindings.Add(new CommandBinding(ApplicationCommands.Cut, (_, e) =>
        {
            if (SelectionLength > 0) { Clipboard.SetText(SelectedText); DeleteCharacter(false); }
            e.Handled = true;
        }, (_, e) => { e.CanExecute = SelectionLength > 0; e.Handled = true; }));
    }

    /// <summary>Canonicalises any valid time and returns invalid input unchanged.</summary>
    public static string Normalize(string value)
    {
        value = value.Trim();
        string[] p = value.Split(':');
        // For example " 7:05 " becomes "07:05", while "7:5" and "24:00" come back trimmed but
        // otherwise unchanged.
        if (p.Length == 2 && p[0].Length is >= 1 and <= 2 && p[1].Length == 2 &&
            p.All(x => x.All(char.IsAsciiDigit)) && int.TryParse(p[0], out int hour) &&
            int.TryParse(p[1], out int minute) && hour < 24 && minute < 60)
            return hour.ToString("00", System.Globalization.CultureInfo.InvariantCulture) + ":" +
                minute.ToString("00", System.Globalization.CultureInfo.InvariantCulture);
        return value;
    }

    protected override void OnPreviewTextInput(TextCompositionEventArgs e)
    {
        // WPF can otherwise replace the editor's selection with otherwise valid digits before
        // the base implementation sees the event. Keep the selection unchanged when rejected.
        e.Handled = true;
        TryInsertText(e.Text);
        base.OnPreviewTextInput(e);
    }

    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
        if (e.Key is Key.Delete or Key.Back) { DeleteCharacter(e.Key == Key.Back); e.Handled = true; }
        base.OnPreviewKeyDown(e);
    }

    void SetText(string value, int caret)
    {
        // SetCurrentValue changes Text without replacing a binding on it.
        SetCurrentValue(TextProperty, value);
        Select(Math.Clamp(caret, 0, value.Length), 0);
    }

    // Insertion is directed by the current caret/selection, not by a global colon search.
    // Clipboard paths share this atomic parser.
    internal bool TryInsertText(string text)
    {
        text = text.Trim();
        if (text.Length == 0) return false;
        // A typed colon starts editing; after it the user may fill either side.
        if (text == ":")
        {
            if (SelectionLength == Text.Length) SetText(":", 0);
            editing = true;
            CaretIndex = Text.IndexOf(':') + 1;
            return true;
        }
        if (text.Contains(':'))
        {
            // Text with a colon replaces everything regardless of selection; "9:30" is accepted,
            // "9:3" and ":30" are not.
            if (text.Length > 5 || !IsPartialTime(text) || text.Split(':')[0].Length == 0 || text.Split(':')[1].Length != 2) return false;
            editing = true;
            SetText(text, text.Length);
            return true;
        }
        if (text.Length > 4 || text.Any(b => !char.IsAsciiDigit(b))) return false;

        int s = SelectionStart, n = SelectionLength;
        // Replacing the whole text starts again from the slot-directed state.
        if (n == Text.Length) editing = false;
        if (editing)
        {
            string v = Text.Remove(s, n).Insert(s, text);
            // If the selection swallowed the colon, it is appended at the end.
            if (!v.Contains(':')) v += ":";
            if (!IsPartialTime(v)) return false;
            SetText(v, s + text.Length);
            return true;
        }

        // Counts the digits before and inside the selection so the edit can be applied to the
        // colon-free digit string.
        int left = Text.Substring(0, s).Count(char.IsAsciiDigit), removed = Text.Substring(s, n).Count(char.IsAsciiDigit);
        string raw = new string(Text.Where(char.IsAsciiDigit).ToArray());
        raw = raw.Remove(left, removed).Insert(left, text);
        if (raw.Length > 4) return false;
        // Example: from "9:" with the caret after 9, typing 3 gives "93:", then 0 gives raw 930
        // and "9:30" with the caret at the end; a further 0 makes "93:00" and is rejected.
        int anchor = raw.Length > 2 ? raw.Length - 2 : raw.Length;
        string value = raw.Insert(anchor, ":");
        if (raw.Length >= 3 && !IsPartialTime(value)) return false;
        int next = left + text.Length;
        // Adds one when the caret lands past the inserted colon.
        SetText(value, next > anchor ? next + 1 : next);
        return true;
    }

    internal void DeleteCharacter(bool backward)
    {
        int i = SelectionStart, n = SelectionLength;
        if (n == Text.Length) { editing = false; SetText(":", 0); return; }
        if (n == 0)
        {
            int x = backward ? i - 1 : i;
            // A colon in the way is skipped, so a single key never removes it; Backspace just
            // after the colon in "12:30" removes the 2, leaving "1:30".
            if (x >= 0 && x < Text.Length && Text[x] == ':') x += backward ? -1 : 1;
            if (x < 0 || x >= Text.Length) return;
            i = x; n = 1;
        }
        string v = Text.Remove(i, n);
        if (!v.Contains(':')) v = v.Insert(Math.Min(i, v.Length), ":");
        // Any deletion that leaves digits switches to caret splicing.
        editing = v != ":";
        SetText(v, i);
    }

    static bool IsPartialTime(string s)
    {
        string[] p = s.Split(':');
        // Empty fields are allowed, so ":" and "1:" pass.
        return p.Length == 2 && p.All(x => x.Length <= 2 && x.All(char.IsAsciiDigit)) &&
            (p[0].Length == 0 || int.Parse(p[0]) < 24) && (p[1].Length == 0 || int.Parse(p[1]) < 60);
    }
}
