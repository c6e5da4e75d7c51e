using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace FenriNor.App;

/// <summary>Places context menus relative to their owner.</summary>
public static class MenuPlacement
{
    /// <summary>
    /// The default is "Left". Any value other than "Right" places the popup under the target's
    /// bottom-left corner, while "Right" places it at the target's top-right corner. The offsets
    /// are added in both cases.
    /// </summary>
    public static readonly DependencyProperty DirectionProperty = DependencyProperty.RegisterAttached(
        "Direction", typeof(string), typeof(MenuPlacement), new PropertyMetadata("Left", OnDirectionChanged));

    private static void OnDirectionChanged(DependencyObject c, DependencyPropertyChangedEventArgs d)
    {
        // Only a Popup reacts; on other elements the value is stored but ignored.
        if (c is not Popup popup) return;
        popup.Placement = PlacementMode.Custom;
        popup.CustomPopupPlacementCallback = (_, p, o) => [new CustomPopupPlacement(
            new Point(GetDirection(popup) == "Right" ? p.Width : 0,
                GetDirection(popup) == "Right" ? 0 : p.Height) + new Vector(o.X, o.Y),
            PopupPrimaryAxis.Vertical)];
    }

    public static void SetDirection(DependencyObject target, string value)
    { target.SetValue(DirectionProperty, value); }
    public static string GetDirection(DependencyObject target) => (string)target.GetValue(DirectionProperty);

    /// <summary>Suppresses the system pointer-relative placement and owns every opening path.</summary>
    public static void Attach(FrameworkElement owner, ContextMenu menu)
    {
        // This stops WPF opening the menu at the pointer, so the two handlers below are the only
        // ways it opens.
        ContextMenuService.SetIsEnabled(owner, false);
        owner.PreviewMouseRightButtonUp += (_, e) =>
        {
            // The click is consumed even when no menu opens.
            e.Handled = true;
            if (owner is DataGrid grid)
            {
                // Right-clicking is the row action. A row and its cell content are valid targets;
                // empty grid space closes the menu instead of opening it.
                if (grid.InputHitTest(e.GetPosition(grid)) is not DependencyObject dependency ||
                    ItemsControl.ContainerFromElement(grid, dependency) is not DataGridRow row)
                { menu.IsOpen = false; return; }
                // An unselected row becomes the sole selection. An already selected row keeps any
                // multi-selection.
                if (!row.IsSelected) grid.SelectedItem = row.Item;
            }
            Open(e.GetPosition(owner));
        };
        owner.PreviewKeyDown += (_, e) =>
        {
            // Only the Apps key or Shift+F10 opens the menu; other keys pass through unhandled.
            // F10 comes as the system key.
            var key = e.Key == Key.System ? e.SystemKey : e.Key;
            if (key != Key.Apps && (key != Key.F10 || (Keyboard.Modifiers & ModifierKeys.Shift) == 0)) return;
            if (owner is DataGrid grid)
            {
                // With no selection, or no generated container for it, the key is left unhandled.
                if (grid.SelectedItem is not { } item ||
                    grid.ItemContainerGenerator.ContainerFromItem(item) is not DataGridRow row) return;
                // The menu opens at the selected row's top-right corner, in owner coordinates.
                Open(row.TranslatePoint(new Point(row.ActualWidth, 0), owner));
            }
            else Open(new Point(owner.ActualWidth, 0));
            e.Handled = true;
        };
        void Open(Point point)
        {
            // A prior menu retains its placement delegate. Close it and reapply every invariant
            // immediately before reopening, rather than relying on a dependency-property transition.
            menu.IsOpen = false;
            menu.PlacementTarget = owner;
            menu.PlacementRectangle = Rect.Empty;
            menu.HorizontalOffset = menu.VerticalOffset = 0;
            menu.Placement = PlacementMode.Custom;
            menu.CustomPopupPlacementCallback = (_, _, _) =>
                [new CustomPopupPlacement(new Point(point.X + 2, point.Y), PopupPrimaryAxis.Vertical)];
            menu.IsOpen = true;
        }
    }

    /// <summary>First-level project menu directly below its ▼ control.</summary>
    public static void Below(FrameworkElement owner, ContextMenu menu)
    {
        // This sets placement only. It neither disables ContextMenuService nor opens the menu.
        menu.PlacementTarget = owner;
        menu.Placement = PlacementMode.Custom;
        menu.CustomPopupPlacementCallback = (_, p, o) =>
        [
            new CustomPopupPlacement(new Point(0, p.Height) + new Vector(o.X, o.Y), PopupPrimaryAxis.Vertical)
        ];
    }
}
