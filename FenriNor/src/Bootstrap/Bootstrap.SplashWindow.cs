/*
 * A fixed-width, centered startup window that shows a heading, a wrapping status line and a thin
 * progress bar. The bar starts out indeterminate and callers change the window only through
 * SetStatus and SetProgress.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Resources;
namespace Bootstrap;

internal sealed class SplashWindow : Window
{
	private readonly TextBlock statusText;

	private readonly ProgressBar progressBar;

	public SplashWindow()
	{
		statusText = new TextBlock
		{
			FontSize = 13.0,
			Margin = new Thickness(0.0, 6.0, 0.0, 12.0),
			TextWrapping = TextWrapping.Wrap
		};
		progressBar = new ProgressBar
		{
			Height = 6.0,
			Minimum = 0.0,
			Maximum = 1.0,
			IsIndeterminate = true
		};
		Title = StringTable.ps();
		Width = 380.0;
		// The width is fixed and the height follows the content, so a status text that wraps onto
		// more lines makes the window taller.
		SizeToContent = SizeToContent.Height;
		ResizeMode = ResizeMode.NoResize;
		WindowStartupLocation = WindowStartupLocation.CenterScreen;
		Background = Brushes.White;
		FontFamily = new FontFamily(StringTable.pZ());
		try
		{
			// If the icon cannot be loaded because of an IO, format or URI error, the window
			// simply has no icon; any other exception still escapes the constructor.
			Icon = BitmapFrame.Create(new Uri(StringTable.pz()));
		}
		catch (Exception ex) when (ex is IOException || ex is NotSupportedException || ex is UriFormatException)
		{
		}
		StackPanel panel = new StackPanel
		{
			Margin = new Thickness(18.0, 14.0, 18.0, 18.0)
		};
		panel.Children.Add(new TextBlock
		{
			Text = StringTable.S(),
			FontSize = 15.0,
			FontWeight = FontWeights.SemiBold
		});
		panel.Children.Add(statusText);
		panel.Children.Add(progressBar);
		Content = panel;
	}

	public void SetStatus(string status)
	{
		statusText.Text = status;
	}

	public void SetProgress(double progress)
	{
		// The first call switches the bar from a moving animation to a filled bar, and no method
		// in this class switches it back.
		progressBar.IsIndeterminate = false;
		// Out-of-range input is clamped to the bar's 0–1 range, so 1.7 shows as full and -0.2 as
		// empty.
		progressBar.Value = Math.Clamp(progress, 0.0, 1.0);
	}
}
