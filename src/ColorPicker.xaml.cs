/*
 * Runs a popover window for choosing a colour from theme and standard grids, a hex text box with a
 * swatch, an opacity slider, the system colour picker, or a pixel sampled from the screen. An
 * IColorPickerManagedModel holds the colours, tooltips and selection; the window reads from it and
 * writes the chosen colour back through SaveCurrentCorlor. Bit flags in the UI mode decide which
 * sections are shown. The constructor reads the owner rectangle and mode, OnSourceInitialized
 * applies the mode and places the window, and OnWindowLoaded fills the grids and wires drag and
 * drop. Screen sampling covers each screen with a nearly transparent topmost window and polls the
 * cursor on a 33 ms timer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using Color = System.Windows.Media.Color;
using Point = System.Windows.Point;
using ColorConverter = System.Windows.Media.ColorConverter;

namespace WindowsUI
{
	/// <summary>
	/// Interaction logic for ColorPicker.xaml
	/// </summary>
	public partial class ColorPicker : FMWindow, INotifyPropertyChanged
	{
		private const int IDD_COLOR_PICKER = 24038;
		/// <summary>
		/// An all-zero ARGB value; OnWindowLoaded treats it, like 0x00FFFFFF, as the transparent
		/// choice.
		/// </summary>
		private const int kARGBNoColor = 0;
		/// <summary>
		/// As a signed ARGB int, -1 is 0xFFFFFFFF: alpha 255 with white RGB. Theme cells whose
		/// stored colour is 0 are painted with it.
		/// </summary>
		private const int kARGBWhiteColor = -1;

		/// <summary>
		/// The ordinal of each value is passed as an int to the model's GetTooltipString, so the
		/// order of these names is significant.
		/// </summary>
		enum TooltipIndex { kTooltipColorSampler, kTooltipHexPickerSwatch, kTooltipHexPickerSwatchInvalid, kTooltipHexPickerTextInvalid, kTooltipHexPickerText, kTooltipThemeColors, kTooltipStandardColors, kTooltipStandardColorsNoDragDrop, kTooltipOtherColor, kTooltipNoneOption };
		/// <summary>
		/// Each bit controls the visibility of one section in SetColorPickerMode. OnWindowLoaded
		/// also tests the bits to decide which grids get wired.
		/// </summary>
		[Flags] enum ColorPaletteParts : UInt32 { kColorPaletteStandardColorsGrid = 0x1, kColorPaletteToSystemColorPicker = 0x2, kColorPaletteOpacitySlider = 0x4, kColorPaletteNoneOption = 0x8, kColorPaletteThemeColorsGrid = 0x10, kColorPaletteHexPicker = 0x20, kColorPaletteColorSampler = 0x40 };
		/// <summary>
		/// Modes are unions of parts. For example, kCPUIFullMode is 0x20|0x4|0x10|0x1|0x2 = 0x37,
		/// and kCPUISamplerMode is 0x20|0x40 = 0x60, which shows only the hex picker and sampler.
		/// The model's value is cast straight to this type, so any bit mix, including
		/// kColorPaletteNoneOption, can arrive.
		/// </summary>
		enum ColorPaletteUIMode : UInt32 { kCPUIMinimumMode = (UInt32)(ColorPaletteParts.kColorPaletteStandardColorsGrid | ColorPaletteParts.kColorPaletteToSystemColorPicker), kCPUIMinimumWithOpacity = kCPUIMinimumMode | (UInt32)ColorPaletteParts.kColorPaletteOpacitySlider, kCPUIThemeMode = (UInt32)ColorPaletteParts.kColorPaletteThemeColorsGrid | kCPUIMinimumMode, kCPUIThemeWithOpacity = (UInt32)ColorPaletteParts.kColorPaletteOpacitySlider | kCPUIThemeMode, kCPUIFullMode = (UInt32)ColorPaletteParts.kColorPaletteHexPicker | kCPUIThemeWithOpacity, kCPUISamplerMode = (UInt32)(ColorPaletteParts.kColorPaletteHexPicker | ColorPaletteParts.kColorPaletteColorSampler) };

		/// <summary>
		/// Used to beep when a key or character is rejected in the hex text box.
		/// </summary>
		[DllImport("user32.dll", SetLastError = true)] static extern bool MessageBeep(MessageBeepType type);
		/// <summary>
		/// Frees the HBITMAP created by GetHbitmap in CaptureScreen.
		/// </summary>
		[DllImport("gdi32.dll")] static extern int DeleteObject(IntPtr o);
		public enum MessageBeepType { Default = -1, Ok = 0x00000000, Error = 0x00000010, Question = 0x00000020, Warning = 0x00000030, Information = 0x00000040 }
		/// <summary>
		/// OnWindowLoaded adds this command as a right-click MouseBinding on every theme and
		/// standard colour button.
		/// </summary>
		public static RoutedCommand RightClickCommand = new RoutedCommand { };
		/// <summary>
		/// Backs the HexPickerSwatchBrush property, and bindings see its changes through the
		/// dependency property system. The default is white.
		/// </summary>
		public static DependencyProperty HexPickerSwatchProperty = DependencyProperty.Register("HexPickerSwatchBrush", typeof(SolidColorBrush), typeof(ColorPicker), new PropertyMetadata(System.Windows.Media.Brushes.White));
		/// <summary>
		/// Highest theme column index, inclusive; loops run from 0 to 11, so 12 columns.
		/// </summary>
		readonly int mMaxColorColumn = 11;
		/// <summary>
		/// Theme rows are indexed from 0 to 2.
		/// </summary>
		private readonly int mThemeColorRowCount = 3;
		/// <summary>
		/// OtherColorsClicked clears this so that losing activation while the system picker is up
		/// doesn't close the window.
		/// </summary>
		bool mCloseWhenDeactivated = true;
		/// <summary>
		/// Saved by ColorSamplerTool_Prehandler before sampling starts; OnPreviewKeyDown restores
		/// it when sampling is cancelled by a key.
		/// </summary>
		string mHexPickerTextBeforeColorSamplerMode = "";
		IColorPickerManagedModel mModel;
		ColorPaletteUIMode mUIMode;
		Button mButtonWithCurrentColor = null;
		/// <summary>
		/// Holds the sampler's cover windows. A non-empty list means sampling is running, and
		/// OnDeactivated then does not close the picker.
		/// </summary>
		List<Window> mTransLayers = new List<Window>();
		bool mShowingSystemColorPicker = false;
		/// <summary>
		/// Prevents scheduling a second close in OnDeactivated and blocks OtherColorsClicked once
		/// closing has begun.
		/// </summary>
		bool mClosingWindow = false;
		/// <summary>
		/// Treated as device pixels: code converts it to WPF units by multiplying with DPIFactor.
		/// </summary>
		Rect mOwnerScreenRect;
		/// <summary>
		/// Set at the end of OnSourceInitialized; the opacity slider and the size-change
		/// re-anchoring do nothing before then.
		/// </summary>
		bool mInitialized = false;
		bool mInColorSamplerMode = false;
		/// <summary>
		/// The first cover window, which holds mouse capture during sampling;
		/// ScreenCaptureTimer_Tick only samples while it is captured.
		/// </summary>
		FrameworkElement mMouseCaptureElem = null;
		readonly int mCaptureWidth = 18;  // Need to be Even number, so that the pixel color in the center is accurate
		readonly int mCaptureHeight = 24;  // Need to be Even number, so that the pixel color in the center is accurate
		/// <summary>
		/// A reusable pixel buffer created in StartCaptureTimer and overwritten by CaptureScreen on
		/// each tick.
		/// </summary>
		Bitmap mCaptruedBmp;
		System.Windows.Threading.DispatcherTimer mCaptureTimer;
		public void SetOwnerScreenRect(Rect rc) { mOwnerScreenRect = rc; }

		/// <summary>
		/// Reads the owner rectangle and UI mode from the model before the window has a handle.
		/// DataContext is this, so the XAML can bind to HexPickerSwatchBrush and
		/// HexPickerTextString.
		/// </summary>
		public ColorPicker(IColorPickerManagedModel model) : base(IDD_COLOR_PICKER, true, false)
		{
			InitializeComponent();
			mModel = model;
			DataContext = this;
			mModel.GetOwnerScreenRect(ref mOwnerScreenRect);
			mUIMode = (ColorPaletteUIMode)(UInt32)(mModel.GetColorPickerUIMode());
		}

		#region HelperFunctions
		/// <summary>
		/// Converts an ARGB int through System.Drawing. For example, 0x80FF0000 gives A=128, R=255,
		/// G=0, B=0, and -1 gives opaque white.
		/// </summary>
		Color GetColor(int nColor){ System.Drawing.Color clr = System.Drawing.Color.FromArgb(nColor);  return Color.FromArgb(clr.A, clr.R, clr.G, clr.B); }
		SolidColorBrush GetBrush(int nColor) { return new SolidColorBrush(GetColor(nColor)); }
		/// <summary>
		/// The inverse of GetColor. The bytes are given least significant first, so on a
		/// little-endian machine the result is 0xAARRGGBB.
		/// </summary>
		int GetValue(Color clr) { return BitConverter.ToInt32(new byte[] { clr.B, clr.G, clr.R, clr.A }, 0); }

		/// <summary>
		/// Returns the cursor position in screen device pixels from Windows Forms, not a WPF
		/// position relative to an element.
		/// </summary>
		private Point GetMousePosition()
		{
			System.Drawing.Point drawingPoint = System.Windows.Forms.Control.MousePosition;
			return new Point(drawingPoint.X, drawingPoint.Y);
		}
		/// <summary>
		/// Returns 1/M11, the number of WPF units per device pixel. At 150% scaling M11 is 1.5, so
		/// the result is about 0.667. Multiplying a device-pixel value by it gives WPF units. It
		/// returns 1 while the element has no presentation source.
		/// </summary>
		private double DPIFactor(UIElement elmt)
		{
			double dpiFactor = 1;
			PresentationSource source = PresentationSource.FromVisual(elmt);
			if (source != null)
			{
				double dpiFactorY = source.CompositionTarget.TransformToDevice.M11;
				dpiFactor = 1 / dpiFactorY;
			}

			return dpiFactor;

		}

		#endregion

		#region Main 
		/// <summary>
		/// Runs once the window has a handle, so DPIFactor can read the real scale. The mode's
		/// visibility is applied before positioning, and mInitialized is set last so the slider and
		/// size handlers stay inactive until the window is placed.
		/// </summary>
		protected override void OnSourceInitialized(EventArgs e)
		{
			base.OnSourceInitialized(e);
			SetColorPickerMode(mUIMode);
			AdjustPopoverPositionAndDirection();
			mInitialized = true;
		}

		/// <summary>
		/// Fills the controls from the model. The slider shows alpha as a percentage, so alpha 128
		/// gives 128*100/255 ≈ 50.2.
		/// </summary>
		private void OnWindowLoaded(object sender, RoutedEventArgs e)
		{
			WindowHelper.InitWindow(this);
			int color = mModel.GetCurrentColor();
			System.Drawing.Color clr = System.Drawing.Color.FromArgb(color);
			SetHexPickerSwatchAndText(GetColor(color));
			sliderOpacity.Value = clr.A * 100.0 / 255.0;
			menuNoneOption.IsChecked = mModel.IsNoneChecked();

			// Marking the swatch as ColorTypeSwatch lets DragDropHandler recognise a drop onto it.
			HexPickerSwatch.Tag = new ColorElementTag(0, 0, ColorElementTag.ColorType.ColorTypeSwatch, 0);
			DragDropManager.SetDropTargetAdvisor(HexPickerSwatch, new ColorDropTargetAdvisor(this));

			Button firstColorMatched = null;
			if (((uint)mUIMode & (uint)ColorPaletteParts.kColorPaletteThemeColorsGrid) > 0)
			{
				DragDropManager.SetDropTargetAdvisor(gridThemeColors, new ColorDropTargetAdvisor(this));
				foreach (var c in gridThemeColors.Children)
				{
					Button b = c as Button;

					if (b != null)
					{
						int row = Grid.GetRow(b);
						int col = Grid.GetColumn(b);
						int colorARGB = mModel.GetThemeColor(row, col);
						// A theme colour of 0 is painted as white, but the tag below keeps the
						// stored 0.
						b.Background = GetBrush((colorARGB == 0) ? kARGBWhiteColor : colorARGB);
						// Matches on RGB only and ignores alpha. The first match wins, and the
						// theme grid is searched before the standard grid.
						if (firstColorMatched == null && (colorARGB & 0xffffff) == (color & 0xffffff))
							firstColorMatched = b;
						b.Tag = new ColorElementTag(row, col, ColorElementTag.ColorType.ColorTypeTheme, colorARGB);
						b.Click += ColorElement_Click;
						b.InputBindings.Add(new MouseBinding(RightClickCommand, new MouseGesture(MouseAction.RightClick)));
						DragDropManager.SetDragSourceAdvisor(b, new ColorDragSourceAdvisor(this));
					}
				}
			}

			if (((uint)mUIMode & (uint)ColorPaletteParts.kColorPaletteStandardColorsGrid) > 0)
			{
				DragDropManager.SetDropTargetAdvisor(gridStandardColors, new ColorDropTargetAdvisor(this));
				// Every child of the standard grid must be a Button, or the foreach cast throws
				// InvalidCastException.
				foreach (Button b in gridStandardColors.Children)
				{
					int row = Grid.GetRow(b);
					int col = Grid.GetColumn(b);
					int colorARGB = mModel.GetStandardColor(row, col);
					b.Background = GetBrush(colorARGB);
					// Standard cells with alpha 0 are skipped. For example, a cell of 0x00000000
					// is not taken as a match for opaque black, although its RGB is the same.
					if (firstColorMatched == null && (colorARGB & 0xff000000) != 0 && (colorARGB & 0xffffff) == (color & 0xffffff))
						firstColorMatched = b;
					b.Tag = new ColorElementTag(row, col, ColorElementTag.ColorType.ColorTypeStandard, colorARGB);
					b.Click += ColorElement_Click;
					b.InputBindings.Add(new MouseBinding(RightClickCommand, new MouseGesture(MouseAction.RightClick)));
					DragDropManager.SetDragSourceAdvisor(b, new ColorDragSourceAdvisor(this));
				}
			}

			// Transparent white or the all-zero value selects the transparent button, overriding
			// any grid match.
			if (color == 0x00ffffff || color == kARGBNoColor)
			{
				firstColorMatched = btnStdColorTransparent;
			}
			btnStdColorTransparent.IsEnabled = mModel.IsTransparentColorSupported();

			HighlightCurrentColorButton(firstColorMatched);

			// Preview handlers run before Click, so the hex text is saved before
			// ColorSamplerTool_Click switches sampling on.
			ColorSamplerTool.PreviewMouseDown += new MouseButtonEventHandler(ColorSamplerTool_PreviewMouseDown);
			ColorSamplerTool.PreviewKeyDown += new KeyEventHandler(ColorSamplerTool_PreviewKeyDown);

			// Pastes are filtered by HexPickerText_PastingHandler. With the IME disabled, typed
			// text reaches HexPickerText_PreviewTextInput character by character.
			DataObject.AddPastingHandler(HexPickerText, HexPickerText_PastingHandler);
			System.Windows.Input.InputMethod.SetIsInputMethodEnabled(HexPickerText, false);

			// DragDropEnabled is a static setting on DragDropManager; it is on only when the hex
			// picker section is part of the mode.
			DragDropManager.DragDropEnabled = ((uint)mUIMode & (uint)ColorPaletteParts.kColorPaletteHexPicker) > 0;

			// Must come after the DragDropEnabled assignment, because InitControlsTooltip reads it
			// to pick the standard grid's tooltip.
			InitControlsTooltip();
		}
		private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// Example: an owner Top of 600 device pixels at 150% scaling with ActualHeight 250
			// gives Top = 400 - 250 + 5 = 155.
			double dpiFactor = DPIFactor(this);
			PopoverArrowConverter converter = this.Resources["DynamicArrowConverter"] as PopoverArrowConverter;
			if (mInitialized)
			{
				// A downward arrow means the popover sits above its owner. When the size changes, the
				// bottom is re-anchored to the owner's top, overlapping it by 5 units.
				if (converter.ArrowDirection == (int)PopoverDirection.kPopoverArrowDown)
					Top = (mOwnerScreenRect.Top * dpiFactor) - this.ActualHeight + 5;
			}
		}
		/// <summary>
		/// While sampling, any key cancels it, not only Escape. Both the text box and the bound
		/// property are set back to the saved text so the swatch matches again. This handler is
		/// also attached to each cover window.
		/// </summary>
		protected void OnPreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (mInColorSamplerMode)
			{
				EnterColorSamplerMode(null, false);
				HexPickerText.Text = mHexPickerTextBeforeColorSamplerMode;
				HexPickerTextString = mHexPickerTextBeforeColorSamplerMode;
				e.Handled = true;
			}
			else
			{
				if (e.Key == Key.Escape)
				{
					mModel.GoBackToParentWindow();
					e.Handled = true;
				}
			}
		}
		/// <summary>
		/// Sampling windows take activation, so a non-empty mTransLayers keeps the picker open. The
		/// close is deferred through a 10 ms timer and marked as not dismissed by a selection.
		/// While the system picker is showing, the window is only hidden.
		/// </summary>
		protected override void OnDeactivated(EventArgs e)
		{
			base.OnDeactivated(e);
			if (mTransLayers.Count == 0 && mCloseWhenDeactivated)
			{
				if (mShowingSystemColorPicker)
				{
					Hide();
				}
				else 
				{
					if (!mClosingWindow)
					{
						mClosingWindow = true;
						System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();
						timer.Tick += CloseColorPickerWindow;
						timer.Interval = TimeSpan.FromMilliseconds(10);
						timer.Start();
						mModel.SetDismissedBySelectingColor(false);
					}
				}
			}
		}
		/// <summary>
		/// After the model is released, handlers that check mModel for null stop calling it.
		/// </summary>
		private void OnWindowClosed(object sender, EventArgs e)
		{
			mModel.CloseWindow();
			mModel = null;
		}
		private void RightClickCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
			e.Handled = true;
		}
		/// <summary>
		/// Copies the clicked cell's colour into the swatch and text only. Nothing is saved and the
		/// window stays open.
		/// </summary>
		private void RightClickExecute(object sender, ExecutedRoutedEventArgs e)
		{
			Button btn = e.Source as Button;
			ColorElementTag tag = (btn != null) ? btn.Tag as ColorElementTag : null;
			if (tag != null)
			{
				if (tag.GetElmtType() == ColorElementTag.ColorType.ColorTypeStandard || tag.GetElmtType() == ColorElementTag.ColorType.ColorTypeTheme)
				{
					SetHexPickerSwatchAndText((btn.Background as SolidColorBrush).Color);
					e.Handled = true;
				}

			}
		}
		#endregion

		#region Functions


		/// <summary>
		/// Places the window 80 device pixels left of the owner and just below it, then shifts it
		/// back inside the screen working area. A bottom overflow overrides a top correction, and a
		/// right overflow overrides a left one. The arrow points down when the result is above the
		/// owner's bottom. Its offset is the centre of the horizontal overlap with the owner. For
		/// example, owner 500–540 with tempLeft 420 and width 300 gives (500+20)-420 = 100 device
		/// pixels.
		/// </summary>
		private void AdjustPopoverPositionAndDirection()
		{
			Left = mOwnerScreenRect.Left - 80.0;
			Top = mOwnerScreenRect.Bottom;
			double dpiFactor = DPIFactor(this);
			double WidthInDevicePixels = (ActualWidth / dpiFactor);
			double HeightInDevicePixels = (ActualHeight / dpiFactor);

			// bounds of current screen
			Rect rectScreenBounds = WpfScreen.GetScreenFrom(this).WorkingArea;

			// special popover rect
			Rect rectPopOver = new Rect(new Point(Left, Top), new Point(Left + WidthInDevicePixels, Top + HeightInDevicePixels));

			double tempTop = Top;
			double tempLeft = Left;

			if (!rectScreenBounds.Contains(rectPopOver))
			{
				if (rectPopOver.Top < rectScreenBounds.Top)
				{
					double deltaTop = Math.Abs(rectScreenBounds.Top - rectPopOver.Top);
					tempTop = rectPopOver.Top + deltaTop;
				}

				if (rectPopOver.Bottom > rectScreenBounds.Bottom)
				{
					double deltaBottom = rectPopOver.Bottom - rectScreenBounds.Bottom;
					tempTop = rectPopOver.Top - deltaBottom;
				}

				if (rectPopOver.Left < rectScreenBounds.Left)
				{
					double deltaLeft = Math.Abs(rectScreenBounds.Left - rectPopOver.Left);
					tempLeft = rectPopOver.Left + deltaLeft;
				}

				if (rectPopOver.Right > rectScreenBounds.Right)
				{
					double deltaRight = rectPopOver.Right - rectScreenBounds.Right;
					tempLeft = rectPopOver.Left - deltaRight;
				}
			}
			PopoverArrowConverter converter = this.Resources["DynamicArrowConverter"] as PopoverArrowConverter;
			// If the popover had to move up past the owner's bottom edge, it sits above the owner,
			// so the arrow points down toward it.
			if (mOwnerScreenRect.Bottom > tempTop)
				converter.ArrowDirection = (int)PopoverDirection.kPopoverArrowDown;
			else
				converter.ArrowDirection = (int)PopoverDirection.kPopoverArrowUp;
			
			double minX = (mOwnerScreenRect.Left > tempLeft) ? mOwnerScreenRect.Left : tempLeft;
			double maxX = ((mOwnerScreenRect.Right > (tempLeft + WidthInDevicePixels)) ? (tempLeft + WidthInDevicePixels) : mOwnerScreenRect.Right);
			double arrowOffset = minX + ((maxX - minX) / 2) - tempLeft;

			// Assign the final calculation properties to the Window.
			Top = tempTop * dpiFactor;
			Left = tempLeft * dpiFactor;
			converter.ArrowHeadOffset = arrowOffset * dpiFactor;
		}


		/// <summary>
		/// Sizes a cover window to the screen's device bounds converted with this window's DPI
		/// factor. Manual startup location lets Left and Top take effect on a window that hasn't
		/// loaded. A loaded window is maximized instead.
		/// </summary>
		private void MaximizeTransparentLayerToScreen(Window wnd, WpfScreen screen)
		{
			if (screen != null)
			{
				double dpiFactor = DPIFactor(this);

				// Bind window bound to screen working area
				if (wnd.IsLoaded == false)
					wnd.WindowStartupLocation = WindowStartupLocation.Manual;
				Rect rc = screen.DeviceBounds;
				wnd.Left = rc.Left * dpiFactor;
				wnd.Top = rc.Top * dpiFactor;
				wnd.Width = rc.Width * dpiFactor;
				wnd.Height = rc.Height * dpiFactor;
				if (wnd.IsLoaded == true)
				{
					wnd.WindowState = WindowState.Maximized;
				}
			}
		}

		/// <summary>
		/// Each section is visible only when its bit is set. Passing kCPUISamplerMode hides every
		/// section but the hex picker and the sampler area.
		/// </summary>
		private void SetColorPickerMode(ColorPaletteUIMode mode)
		{
			gridColorSwatch.Visibility = (((uint)mode & (uint)ColorPaletteParts.kColorPaletteHexPicker) > 0) ? Visibility.Visible : Visibility.Collapsed;
			gridScreenshot.Visibility = (((uint)mode & (uint)ColorPaletteParts.kColorPaletteColorSampler) > 0) ? Visibility.Visible : Visibility.Collapsed;
			gridThemeColors.Visibility = (((uint)mode & (uint)ColorPaletteParts.kColorPaletteThemeColorsGrid) > 0) ? Visibility.Visible : Visibility.Collapsed;
			gridStandardColors.Visibility = (((uint)mode & (uint)ColorPaletteParts.kColorPaletteStandardColorsGrid) > 0) ? Visibility.Visible : Visibility.Collapsed;
			gridOpacity.Visibility = (((uint)mode & (uint)ColorPaletteParts.kColorPaletteOpacitySlider) > 0) ? Visibility.Visible : Visibility.Collapsed;
			gridOtherControls.Visibility = (((uint)mode & (uint)ColorPaletteParts.kColorPaletteToSystemColorPicker) > 0) ? Visibility.Visible : Visibility.Collapsed;
			menuNoneOption.Visibility = (((uint)mode & (uint)ColorPaletteParts.kColorPaletteNoneOption) > 0) ? Visibility.Visible : Visibility.Collapsed;
		}

		/// <summary>
		/// A single string is reused; each GetTooltipString call overwrites it through ref before
		/// it is assigned.
		/// </summary>
		private void InitControlsTooltip()
		{
			string tooltip="";

			mModel.GetTooltipString((int)TooltipIndex.kTooltipColorSampler, ref tooltip);
			ColorSamplerTool.ToolTip = tooltip;

			mModel.GetTooltipString((int)TooltipIndex.kTooltipHexPickerSwatch, ref tooltip);
			HexPickerSwatch.ToolTip = tooltip;

			mModel.GetTooltipString((int)TooltipIndex.kTooltipHexPickerText, ref tooltip);
			HexPickerText.ToolTip = tooltip;

			mModel.GetTooltipString((int)TooltipIndex.kTooltipThemeColors, ref tooltip);
			gridThemeColors.ToolTip = tooltip;

			mModel.GetTooltipString(
				DragDropManager.DragDropEnabled ? 
				(int)TooltipIndex.kTooltipStandardColors : (int)TooltipIndex.kTooltipStandardColorsNoDragDrop, 
				ref tooltip);
			gridStandardColors.ToolTip = tooltip;

			mModel.GetTooltipString((int)TooltipIndex.kTooltipOtherColor, ref tooltip);
			menuOtherColor.ToolTip = tooltip;

			mModel.GetTooltipString((int)TooltipIndex.kTooltipNoneOption, ref tooltip);
			menuNoneOption.ToolTip = tooltip;
		}

		/// <summary>
		/// Unlike the load-time search, this compares the full colour including alpha. It returns
		/// null when nothing matches, which makes HighlightCurrentColorButton clear the highlight.
		/// Theme cells with alpha 0 never match.
		/// </summary>
		private Button FindButtonWithColor(Color color)
		{
			if (color == Color.FromArgb(0, 255, 255, 255))
			{
				return btnStdColorTransparent;
			}

			if (gridThemeColors.Visibility == Visibility.Visible)
			{
				foreach (var obj in gridThemeColors.Children)
				{
					Button b = obj as Button;

					if (b != null)
					{
						ColorElementTag t = b.Tag as ColorElementTag;
						if (t != null && (t.GetColorAsARGB() & 0xff000000) > 0 && GetColor(t.GetColorAsARGB()) == color)
							return b;
					}
				}
			}

			if (gridStandardColors.Visibility == Visibility.Visible)
			{
				foreach (Button b in gridStandardColors.Children)
				{
					if ((b.Background as SolidColorBrush).Color == color)
						return b;
				}
			}

			return null;
		}

		/// <summary>
		/// Does nothing when the button is unchanged. Otherwise it removes the mark from the old
		/// button, then marks the new one. Either may be null.
		/// </summary>
		private void HighlightCurrentColorButton(Button btn)
		{
			if (mButtonWithCurrentColor != btn)
			{
				SetColorElementAsCurrentColor(mButtonWithCurrentColor, false);
				SetColorElementAsCurrentColor(btn, true);
				mButtonWithCurrentColor = btn;
			}
		}

		/// <summary>
		/// Follows the first-Grid chain of the button's template to its innermost Grid and fills
		/// its Paths with the inverted colour. Alpha 0 is treated as 255. For example, red
		/// 0xFFFF0000 XOR 0xFFFFFF gives 0xFF00FFFF, cyan. Hidden rather than Collapsed keeps the
		/// layout unchanged.
		/// </summary>
		private void SetColorElementAsCurrentColor(Button btn, bool show)
		{
			if (btn != null)
			{
				Grid hoverVisualGrid = null, innermostGrid = null;
				DependencyObject parent = btn;
				while ((hoverVisualGrid = FMUtils.FindVisualChild<Grid>(parent)) != null)
				{
					innermostGrid = hoverVisualGrid;
					parent = innermostGrid;
				}

				if (innermostGrid != null)
				{
					Color clr = (btn.Background as SolidColorBrush).Color;
					System.Drawing.Color c = System.Drawing.Color.FromArgb(clr.A > 0 ? clr.A : 0xff, clr.R, clr.G, clr.B);
					int invertedColor = c.ToArgb() ^ 0xffffff;
					foreach (Path p in FMUtils.FindVisualChildren<Path>(innermostGrid))
					{
						p.Fill = GetBrush(invertedColor);
					}
					innermostGrid.Visibility = show ? Visibility.Visible : Visibility.Hidden;
				}
			}
		}


		#endregion

		#region Event Handlers
		/// <summary>
		/// Selecting a cell saves it at once, flags the dismissal as a selection, and returns to
		/// the parent.
		/// </summary>
		private void ColorElement_Click(object sender, RoutedEventArgs e)
		{
			HexPickerSwatchBrush = (sender as Button).Background as SolidColorBrush;
			SaveCurrentCorlor();
			if (mModel != null)
			{
				mModel.SetDismissedBySelectingColor(true);
				mModel.GoBackToParentWindow();
			}
		}

		/// <summary>
		/// Maps the 0–100 slider onto alpha 0–255. At 50, 127.5 rounds to even, giving 128. The new
		/// alpha is saved immediately.
		/// </summary>
		private void OpacitySlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (mInitialized == false)
				return;
			Color color = HexPickerSwatchBrush.Color;
			color.A = (byte)Math.Round((sliderOpacity.Value * 255) / 100, 0);
			SetColorInSwatchOnly(color);
			SaveCurrentCorlor();
		}

		/// <summary>
		/// Hides the window through the dispatcher, shows the system picker, and then closes as
		/// dismissed by a selection. mCloseWhenDeactivated is cleared so OnDeactivated won't close
		/// the window during this sequence.
		/// </summary>
		private void OtherColorsClicked(object sender, RoutedEventArgs e)
		{
			if (mClosingWindow)
				return;
			mCloseWhenDeactivated = false;
			Dispatcher.BeginInvoke(new Action(this.Hide));
			mShowingSystemColorPicker = true;
			mModel.ShowSystemColorPicker();
			mShowingSystemColorPicker = false;
			mModel.SetDismissedBySelectingColor(true);
			CloseColorPickerWindow(null, null);
		}

		/// <summary>
		/// Stores the menu item's checked state in the model and closes without saving the swatch
		/// colour.
		/// </summary>
		private void NoneOptionClicked(object sender, RoutedEventArgs e)
		{
			MenuItem mi = sender as MenuItem;
			mModel.SetNoneChecked(mi.IsChecked);
			CloseColorPickerWindow(null, null);
		}

		public event PropertyChangedEventHandler PropertyChanged;
		protected void OnPropertyChanged(string name)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(name));
			}
		}
		/// <summary>
		/// Holds the colour being edited; the swatch, the hex text and SaveCurrentCorlor all read
		/// this property.
		/// </summary>
		public SolidColorBrush HexPickerSwatchBrush
		{
			get { return (SolidColorBrush)GetValue(HexPickerSwatchProperty); }
			set { SetValue(HexPickerSwatchProperty, value); }
		}

		/// <summary>
		/// HexPickerText_PreviewKeyDown checks the visible invalid indicator and skips saving on
		/// Return.
		/// </summary>
		private void SetInvalidColors()
		{
			HexPickerSwatchBrush = new SolidColorBrush(Colors.White);
			pathInvalidColorIndicator.Visibility = Visibility.Visible;
		}
		private void SetColorInSwatchOnly(Color color)
		{
			HexPickerSwatchBrush = new SolidColorBrush(color);
			pathInvalidColorIndicator.Visibility = Visibility.Hidden;
		}
		/// <summary>
		/// Raises a change for HexPickerTextString so the text binding rereads the text derived
		/// from the new brush.
		/// </summary>
		private void SetHexPickerSwatchAndText(Color color)
		{
			SetColorInSwatchOnly(color);

			OnPropertyChanged("HexPickerTextString");
		}

		private void HexPickerSwatch_Click(object sender, RoutedEventArgs e)
		{
			HexPickerSwatchBrush = (sender as Button).Background as SolidColorBrush;
			SaveCurrentCorlor();
			if (mModel != null)
			{
				mModel.SetDismissedBySelectingColor(true);
				mModel.GoBackToParentWindow();
			}
		}

		public string HexPickerTextString
		{
			get
			{
				// The brush text is "#AARRGGBB". Substring(3) drops the '#' and alpha, so
				// "#80FF0000" becomes "FF0000".
				return HexPickerSwatchBrush.ToString().Substring(3);
			}
			set
			{
				// Spaces are removed first. A 3-digit value is doubled per digit: "F0A" becomes
				// "FF0A", then "FF00A", then "FF00AA".
				string str = value.Replace(" ", "");
				if (str.Length == 3) //shorthand hex
				{
					char[] values = str.ToCharArray();
					str = str.Insert(0, values[0].ToString());
					str = str.Insert(2, values[1].ToString());
					str = str.Insert(4, values[2].ToString());
				}

				bool enterEnabled = false;

				if (str.Length == 6)
				{
					enterEnabled = true;
					Color color = HexPickerSwatchBrush.Color;
					// Keeps the swatch's current alpha, except in sampler mode, where alpha is
					// forced to FF.
					Color updatedColor = (Color)ColorConverter.ConvertFromString("#" + (mInColorSamplerMode ? "FF" : color.A.ToString("X2")) + str.PadLeft(6, '0'));
					SetColorInSwatchOnly(updatedColor);
				}
				else
				{
					SetInvalidColors();
				}
				// Any length other than 6 digits disables the swatch button, and both tooltips
				// switch to their invalid texts.
				HexPickerSwatch.IsEnabled = enterEnabled;

				int yesIndex = enterEnabled ? (int)TooltipIndex.kTooltipHexPickerSwatch : (int)TooltipIndex.kTooltipHexPickerSwatchInvalid;
				int noIndex = enterEnabled ? (int)TooltipIndex.kTooltipHexPickerText : (int)TooltipIndex.kTooltipHexPickerTextInvalid;

				string tooltip="";
				mModel.GetTooltipString(noIndex, ref tooltip);
				HexPickerText.ToolTip = tooltip;
				mModel.GetTooltipString(yesIndex, ref tooltip);
				HexPickerSwatch.ToolTip = tooltip;
			}
		}

		/// <summary>
		/// Space only beeps. Return saves the swatch if it is valid and returns to the parent
		/// window either way.
		/// </summary>
		private void HexPickerText_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Space || e.Key == Key.Return || e.Key == Key.Return)
			{
				if (e.Key == Key.Space)
					MessageBeep(MessageBeepType.Warning);
				else
				{
					if (pathInvalidColorIndicator.Visibility != Visibility.Visible) 
					{
						SaveCurrentCorlor();
					}
					if (mModel != null)
					{
						mModel.GoBackToParentWindow();
					}
				}
				e.Handled = true;
			}
		}

		/// <summary>
		/// Rejects any character that doesn't parse as hex, with a beep. When the box is full and
		/// nothing is selected, typing overwrites: the last character is dropped and the new one
		/// inserted at the caret. If MaxLength were 6, "ABCDEF" with the caret at 2 and input "1"
		/// would become "AB1CDE" with the caret at 3. With the caret at the end, the input only
		/// beeps.
		/// </summary>
		private void HexPickerText_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			int value;
			e.Handled = !int.TryParse(e.Text, System.Globalization.NumberStyles.HexNumber, CultureInfo.CurrentCulture, out value);
			if (e.Handled == false)
			{
				TextBox tb = sender as TextBox;
				if (tb.Text.Length == tb.MaxLength && tb.SelectedText.Length == 0)
				{
					int pos = (tb.CaretIndex < tb.MaxLength) ? tb.CaretIndex : (tb.CaretIndex - 1);
					if (tb.CaretIndex < tb.MaxLength)
					{
						tb.Text = tb.Text.Remove(tb.Text.Length - 1, 1).Insert(pos, e.Text.ToUpper());
						tb.CaretIndex = pos + 1;
					}
					else
					{
						MessageBeep(MessageBeepType.Warning);
					}
					e.Handled = true;
				}
			}
			else
			{
				MessageBeep(MessageBeepType.Warning);
			}
		}

		/// <summary>
		/// Each edit is parsed at once, so the swatch and tooltips follow the text as it is typed.
		/// </summary>
		private void HexPickerText_TextChanged(object sender, TextChangedEventArgs e)
		{
			HexPickerTextString = (sender as TextBox).Text;
		}

		/// <summary>
		/// Keeps only hex digits, upper-cased and with spaces removed. It then replaces the
		/// selection, inserts at the caret and truncates to MaxLength. The caret is capped at
		/// MaxLength as well.
		/// </summary>
		private void HexPickerText_PastingHandler(object sender, DataObjectPastingEventArgs e)
		{
			if (e.SourceDataObject.GetDataPresent(DataFormats.Text, true))
			{
				var text = e.SourceDataObject.GetData(DataFormats.Text) as string;
				Regex regex = new Regex("[^a-fA-F0-9\\s]");
				text = regex.Replace(text, "").ToUpper().Replace(" ", "");

				int caret = HexPickerText.CaretIndex;
				string nextText = HexPickerText.Text.Remove(HexPickerText.SelectionStart, HexPickerText.SelectionLength);
				int nextCaret = caret + text.Length;
				if (nextCaret > HexPickerText.MaxLength)
					nextCaret = HexPickerText.MaxLength;

				// Update text with clip board text
				nextText = nextText.Insert(caret, text);
				if (nextText.Length > HexPickerText.MaxLength)
					nextText = nextText.Substring(0, HexPickerText.MaxLength);

				HexPickerText.Text = nextText;
				HexPickerText.CaretIndex = nextCaret;

				// Cancel default pasting behavior.
				e.CancelCommand();
			}
		}

		/// <summary>
		/// The colour comes from the dragged element's background, and the kind of source comes
		/// from DragDropManager's original drag source. Theme onto theme moves a column. Any other
		/// source onto theme writes the colour. A drop onto the swatch loads it, and a theme cell
		/// onto the standard grid refreshes the theme grid. A null or untagged target is ignored.
		/// </summary>
		public void DragDropHandler(UIElement dragSource, Button btnTarget)
		{
			ColorElementTag tagTarget = (btnTarget != null) ? btnTarget.Tag as ColorElementTag : null;
			if (tagTarget != null)
			{
				Button btnSource = dragSource as Button;
				Button btnOriginalSource = DragDropManager.GetOrginalDragSource() as Button;
				ColorElementTag tagSource = (btnOriginalSource != null) ? btnOriginalSource.Tag as ColorElementTag : null;
				Color color = (btnSource.Background as SolidColorBrush).Color;
				int colorARGB = GetValue(color);
				if (tagTarget.GetElmtType() == ColorElementTag.ColorType.ColorTypeTheme)
				{
					if (tagSource.GetElmtType() == ColorElementTag.ColorType.ColorTypeTheme)
					{
						// Drag to theme grid --> theme grid
						MoveThemeColorColumn(tagSource.GetCol(), tagTarget.GetCol());
					}
					else
					{
						// Drag to theme grid --> color swatch
						DropColorToThemeGrid(tagTarget.GetRow(), tagTarget.GetCol(), colorARGB);
					}

				}
				else if (tagTarget.GetElmtType() == ColorElementTag.ColorType.ColorTypeSwatch)
				{
					// Drag to color swatch
					DropColorToSwatch(colorARGB);
				}
				else if (tagTarget.GetElmtType() == ColorElementTag.ColorType.ColorTypeStandard)
				{
					if (tagSource != null && (tagSource.GetElmtType() == ColorElementTag.ColorType.ColorTypeTheme))
					{
						// Drag to and from standard colors grid -> theme grid. Refresh the theme grid since they are swapped;
						RefreshThemeColorGrid();
					}
				}
			}
		}

		/// <summary>
		/// Only loads the colour into the swatch without saving. The text is focused and selected,
		/// so Return confirms it.
		/// </summary>
		public void DropColorToSwatch(int color)
		{
			SetHexPickerSwatchAndText(GetColor(color));
			HexPickerText.Focus();
			HexPickerText.SelectAll();
		}

		/// <summary>
		/// When the model accepts the move, every column between the two, inclusive, is redrawn; 2
		/// to 5 redraws columns 2, 3, 4 and 5. The highlight is then searched again, because the
		/// current colour may now sit on another button.
		/// </summary>
		public void MoveThemeColorColumn(int fromCol, int toCol)
		{
			if (fromCol == toCol)
				return;

			if (mModel.MoveThemeColor(fromCol, toCol))
			{
				int start = (fromCol > toCol) ? toCol : fromCol;
				int end = (fromCol > toCol) ? fromCol : toCol;
				for (int col = start; col <= end; col++)
				{
					RefreshThemeColorColumn(col);
				}
			}

			Button foundButton = FindButtonWithColor(GetColor(mModel.GetCurrentColor()));
			HighlightCurrentColorButton(foundButton);
		}

		/// <summary>
		/// After the model update, all three rows of the column are reread and retagged, and the
		/// current-colour highlight is searched again.
		/// </summary>
		public void DropColorToThemeGrid(int row, int col, int color)
		{
			mModel.SetThemeColor(1, col, color);

			for (int row2 = 0; row2 < mThemeColorRowCount; row2++)
			{
				Button btn = gridThemeColors.Children.Cast<Button>().First(e => Grid.GetRow(e) == row2 && Grid.GetColumn(e) == col);
				int c = mModel.GetThemeColor(row2, col);
				btn.Background = GetBrush((c == 0) ? kARGBWhiteColor : c);
				btn.Tag = new ColorElementTag(1, col, ColorElementTag.ColorType.ColorTypeTheme, c);
			}

			Button foundButton = FindButtonWithColor(GetColor(mModel.GetCurrentColor()));
			HighlightCurrentColorButton(foundButton);
		}
#endregion

		#region EventHandlersForScreenCapturing
		/// <summary>
		/// If the tool already holds mouse capture, capture is released and the input is marked
		/// handled. Otherwise the hex text is backed up so a cancelled sampling can restore it.
		/// </summary>
		private void ColorSamplerTool_Prehandler(object sender, InputEventArgs e)
		{
			FrameworkElement button = sender as FrameworkElement;
			if (button != null)
			{
				if (button.IsMouseCaptured == true)
				{
					System.Windows.Input.Mouse.Capture(null);
					e.Handled = true;
				}
				else
				{
					// Backup the HexPickerText before take screen capture 
					mHexPickerTextBeforeColorSamplerMode = HexPickerText.Text;
				}
			}
		}

		private void ColorSamplerTool_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			ColorSamplerTool_Prehandler(sender, e);
		}

		private void ColorSamplerTool_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// Only Space and Return go through the prehandler, since these are the keys that press
			// a button.
			if (e.Key == Key.Space || e.Key == Key.Return || e.Key == Key.Return)
			{
				ColorSamplerTool_Prehandler(sender, e);
			}
		}

		private void ColorSamplerTool_Click(object sender, RoutedEventArgs e)
		{
			EnterColorSamplerMode(sender, !mInColorSamplerMode);
		}

		/// <summary>
		/// The UI mode is switched before the flag is set. On entry, the cover windows are created,
		/// the first one captures the mouse, outside clicks are hooked and the timer starts. On
		/// exit, the same steps are undone in reverse and the windows are closed. While the flag is
		/// set, the HexPickerTextString setter forces alpha FF.
		/// </summary>
		private void EnterColorSamplerMode(object sender, bool value)
		{
			SetColorPickerMode(value? ColorPaletteUIMode.kCPUISamplerMode : mUIMode);
			mInColorSamplerMode = value;

			if (mInColorSamplerMode == true)
			{
				CreateTransparentScreenLayer();

				mMouseCaptureElem = mTransLayers.ElementAt(0);
				System.Windows.Input.Mouse.Capture(mMouseCaptureElem, CaptureMode.Element);
				Mouse.AddPreviewMouseDownOutsideCapturedElementHandler(mMouseCaptureElem, PreviewMouseDownOutsideCapturedElementHandler);
				Mouse.AddPreviewMouseUpOutsideCapturedElementHandler(mMouseCaptureElem, PreviewMouseUpOutsideCapturedElementHandler);
				StartCaptureTimer();
			}
			else
			{
				// Stop Capture, release resources
				if (mCaptureTimer != null)
				{
					mCaptureTimer.Stop();
					mCaptureTimer = null;
				}

				Mouse.RemovePreviewMouseDownOutsideCapturedElementHandler(mMouseCaptureElem, PreviewMouseDownOutsideCapturedElementHandler);
				Mouse.RemovePreviewMouseUpOutsideCapturedElementHandler(mMouseCaptureElem, PreviewMouseUpOutsideCapturedElementHandler);
				if (mMouseCaptureElem.IsMouseCaptured)
				{
					System.Windows.Input.Mouse.Capture(null);
				}
				RemoveTransparentScreenLayer();
			}
		}

		/// <summary>
		/// A click on a cover window ends sampling and saves the colour the timer last put in the
		/// swatch. The picker is reactivated, because the cover windows took activation, and the
		/// window returns to the parent.
		/// </summary>
		private void TransparentLayer_MouseDownHandler(object sender, MouseButtonEventArgs e)
		{
			EnterColorSamplerMode(sender, false);
			SaveCurrentCorlor();

			if (mModel != null)
			{
				if (IsActive == false)
					Activate();
				mModel.GoBackToParentWindow();
			}
			e.Handled = true;
		}

		/// <summary>
		/// Builds one topmost borderless window per screen, only when none exist yet. The
		/// background alpha of 1 is nearly invisible but, unlike alpha 0 in a transparent window,
		/// still receives mouse input. The primary screen's window is shown after all others.
		/// Capture goes to the first window in AllScreens order.
		/// </summary>
		private void CreateTransparentScreenLayer()
		{
			// Create and show Input Mask Window covering all screens
			if (mTransLayers.Count == 0)
			{
				WpfScreen primaryScreen = null;
				Window primaryWindow = null;

				foreach (WpfScreen screen in WpfScreen.AllScreens().ToList())
				{
					// Transparent window to capture left mouse button to pick color from Screen
					Window transparentWindow = new Window();
					transparentWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
					transparentWindow.WindowState = WindowState.Normal;
					transparentWindow.WindowStyle = WindowStyle.None;
					transparentWindow.ShowInTaskbar = false;
					transparentWindow.AllowsTransparency = true;
					transparentWindow.Background = GetBrush(0x01ffffff);
					transparentWindow.Topmost = true;
					transparentWindow.MouseDown += TransparentLayer_MouseDownHandler;
					transparentWindow.PreviewKeyDown += OnPreviewKeyDown;
					mTransLayers.Add(transparentWindow);

					if (screen.IsPrimary)
					{
						primaryScreen = screen;
						primaryWindow = transparentWindow;
					}
					else
					{
						transparentWindow.Show();
						MaximizeTransparentLayerToScreen(transparentWindow, screen);
					}
				}
				if (primaryWindow != null && primaryScreen != null)
				{
					primaryWindow.Show();
					MaximizeTransparentLayerToScreen(primaryWindow, primaryScreen);
				}
			}
		}

		/// <summary>
		/// Clearing the list lets the next sampling build fresh windows and lets OnDeactivated
		/// close the picker again.
		/// </summary>
		private void RemoveTransparentScreenLayer()
		{
			foreach (Window transparentWindow in mTransLayers)
			{
				transparentWindow.Close();
			}
			mTransLayers.Clear();
		}

		/// <summary>
		/// 33 ms gives about 30 samples a second. The 18x24 ARGB buffer is allocated anew on each
		/// start.
		/// </summary>
		private void StartCaptureTimer()
		{
			mCaptureTimer = new System.Windows.Threading.DispatcherTimer();
			mCaptureTimer.Tick += new EventHandler(ScreenCaptureTimer_Tick);
			mCaptureTimer.Interval = new TimeSpan(0, 0, 0, 0, 33);
			mCaptureTimer.Start();
			mCaptruedBmp = new Bitmap(mCaptureWidth, mCaptureHeight, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
		}

		/// <summary>
		/// Writes the swatch colour to the model as 0xAARRGGBB through GetValue. It runs on
		/// selection, slider change, Return and sampler click.
		/// </summary>
		private void SaveCurrentCorlor()
		{
			if (HexPickerSwatchBrush != null)
			{
				mModel.SetCurrentColor(GetValue(HexPickerSwatchBrush.Color));
			}
		}

		/// <summary>
		/// Serves both as a timer Tick handler and as a direct call. Stopping the timer makes the
		/// deferred close fire only once.
		/// </summary>
		private void CloseColorPickerWindow(object sender, EventArgs e)
		{
			if (sender is System.Windows.Threading.DispatcherTimer)
				(sender as System.Windows.Threading.DispatcherTimer).Stop();
			mClosingWindow = true;
			Close();
		}

		/// <summary>
		/// Works only while the cover window holds capture. With the cursor over the picker, the
		/// preview is hidden and the model's colour is shown. Otherwise a block is copied around
		/// the cursor: at x=500, startX = 500 - 9 = 491.
		/// </summary>
		private void ScreenCaptureTimer_Tick(object sender, EventArgs e)
		{
			if (mMouseCaptureElem != null && mMouseCaptureElem.IsMouseCaptured)
			{
				// The WPF .Location returns coordinates relative to screen 0 and not 
				// counting the DPI or the DIP scaling to physical. As you can see below, 
				// User32 and GDI (CopyFromScreen) do not use the DPI or DIP scaling.
				Point mousePos = Mouse.GetPosition(this);
				bool showScreenshotOutOfColorPicker = (mousePos.X < 0) || (mousePos.Y < 0) || (mousePos.X > ActualWidth) || (mousePos.Y > ActualHeight);
				if (showScreenshotOutOfColorPicker)
				{
					if (imgCaptured.Visibility != Visibility.Visible)
						imgCaptured.Visibility = Visibility.Visible;

					System.Drawing.Point drawingPoint = System.Windows.Forms.Control.MousePosition;
					int startX = drawingPoint.X - (mCaptureWidth >> 1);
					int startY = drawingPoint.Y - (mCaptureHeight >> 1);
					System.Drawing.Size blockSize = new System.Drawing.Size(mCaptureWidth, mCaptureHeight);

					WpfScreen windowScreen = WpfScreen.GetScreenFrom(this);
					WpfScreen currentScreen = WpfScreen.GetScreenFrom(new System.Windows.Point(drawingPoint.X, drawingPoint.Y));

					double scaleFactor = DPIFactor(this);
					// If window and cursor are on different monitors, scale the 
					// start position by the DPI factor of the window.
					if (windowScreen.DeviceName != currentScreen.DeviceName)
					{
						startX = (int)(startX * scaleFactor);
						startY = (int)(startY * scaleFactor);
					}

					CaptureScreen(startX, startY, blockSize);
				}
				else
				{
					imgCaptured.Source = null;          // Prevent memory leak
					imgCaptured.Visibility = Visibility.Hidden;
					gridScreenshot.Background = GetBrush(mModel.GetCurrentColor());
					SetHexPickerSwatchAndText(GetColor(mModel.GetCurrentColor()));
				}
			}
		}

		/// <summary>
		/// Copies the block into the shared bitmap and samples its centre pixel at (9, 12). Each
		/// channel below 255 is lowered by one, so 0x80 becomes 0x7F. Setting the hex text updates
		/// the swatch through TextChanged. The pixel marker's stroke uses the inverted sampled
		/// colour. The HBITMAP is wrapped as a BitmapSource, then freed in finally.
		/// </summary>
		private void CaptureScreen(int startX, int startY, System.Drawing.Size blockSize)
		{
			System.Drawing.Graphics gfx = System.Drawing.Graphics.FromImage(mCaptruedBmp);   // Must remember to Dispose anything used.
			gfx.CopyFromScreen(startX, startY, 0, 0, blockSize);
			gfx.Dispose();  // Must dispose.

			IntPtr handle = IntPtr.Zero;
			try
			{
				handle = mCaptruedBmp.GetHbitmap();
				Color c = HexPickerSwatchBrush.Color;
				System.Drawing.Color ct = mCaptruedBmp.GetPixel((mCaptruedBmp.Width >> 1), (mCaptruedBmp.Height >> 1));
				Color cColor = Color.FromArgb(c.A, (byte)((ct.R == 0xff) ? ct.R : ct.R - 1), (byte)((ct.G == 0xff) ? ct.G : ct.G - 1), (byte)((ct.B == 0xff) ? ct.B : ct.B - 1));

				HexPickerText.Text = cColor.R.ToString("X2") + cColor.G.ToString("X2") + cColor.B.ToString("X2");
				selectedPixel.Stroke = GetBrush(ct.ToArgb()^ 0xffffff);
				imgCaptured.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
								handle,
								IntPtr.Zero,
								Int32Rect.Empty,
								System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
			}
			finally
			{
				DeleteObject(handle);
			}
		}

		/// <summary>
		/// Pushes a nested dispatcher frame that ends when a Render-priority callback runs, so
		/// queued work at higher priorities is processed first.
		/// </summary>
		private void ForceUIToUpdate()
		{
			DispatcherFrame frame = new DispatcherFrame();
			Dispatcher.CurrentDispatcher.BeginInvoke(
				DispatcherPriority.Render,
				new DispatcherOperationCallback(delegate(object parameter)
				{
					frame.Continue = false;
					return null;
				}),
				null);
			Dispatcher.PushFrame(frame);
		}

		/// <summary>
		/// A click outside the captured cover window cancels sampling without saving.
		/// </summary>
		private void PreviewMouseDownOutsideCapturedElementHandler(object sender, MouseButtonEventArgs e)
		{
			EnterColorSamplerMode(sender, false);
			e.Handled = true;
		}
		/// <summary>
		/// Consumes the matching button release so it doesn't reach other elements.
		/// </summary>
		private void PreviewMouseUpOutsideCapturedElementHandler(object sender, MouseButtonEventArgs e)
		{
			e.Handled = true; 
		}
		#endregion

		#region DragDropSupport
		/// <summary>
		/// Redraws all 12 theme columns from the model.
		/// </summary>
		public void RefreshThemeColorGrid()
		{
			for (int i = 0; i <= mMaxColorColumn; i++)
			{
				RefreshThemeColorColumn(i);
			}
		}
		/// <summary>
		/// Out-of-range columns are ignored. Each row and column must hold a Button, or Cast or
		/// First throws.
		/// </summary>
		public void RefreshThemeColorColumn(int col)
		{
			if (col < 0 || col > mMaxColorColumn)
				return;
			for (int row = 0; row < mThemeColorRowCount; row++)
			{
				Button btn = gridThemeColors.Children.Cast<Button>().First(e => Grid.GetRow(e) == row && Grid.GetColumn(e) == col);
				int colorARGB = mModel.GetThemeColor(row, col);
				btn.Background = GetBrush((colorARGB == 0) ? kARGBWhiteColor : colorARGB);
				btn.Tag = new ColorElementTag(row, col, ColorElementTag.ColorType.ColorTypeTheme, colorARGB);
			}
		}

		/// <summary>
		/// Previews a column move without changing the model. Columns outside the range show the
		/// model's colours, and the target shows a checkerboard. Columns between shift by one
		/// toward the source: moving 2 to 5 shows model columns 3, 4 and 5 at 2, 3 and 4. Moving 5
		/// to 2 shows model columns 2, 3 and 4 at 3, 4 and 5. Equal columns show the model
		/// unchanged.
		/// </summary>
		public void UpdateDragDropThemeColors(int colSource, int colTarget)
		{
			int start = (colSource > colTarget) ? colTarget : colSource;
			int end = (colSource > colTarget) ? colSource : colTarget;
			for (int col = 0; col <= mMaxColorColumn; col++)
			{
				if (col < start || col > end)
				{
					RefreshThemeColorColumn(col);
				}
				else
				{
					for (int row = 0; row < mThemeColorRowCount; row++)
					{
						Button btn = gridThemeColors.Children.Cast<Button>().First(e => Grid.GetRow(e) == row && Grid.GetColumn(e) == col);
						if (colSource == colTarget)
						{
							int colorARGB = mModel.GetThemeColor(row, col);
							btn.Background = GetBrush((colorARGB == 0) ? kARGBWhiteColor : colorARGB);
						}
						else
						{
							if (col == colTarget)
							{
								btn.Background = this.Resources["CheckerboardBrush"] as DrawingBrush;
							}
							else
							{
								int colorARGB = mModel.GetThemeColor(row, ((colSource > colTarget) ? (col - 1) : (col + 1)));
								btn.Background = GetBrush((colorARGB == 0) ? kARGBWhiteColor : colorARGB);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// A negative column hides the highlight; otherwise the border is moved into that column
		/// and shown.
		/// </summary>
		public void HighlightDropTargetThemeColumn(int col)
		{
			if (col >= 0)
				borderThemeDropHighlight.SetValue(Grid.ColumnProperty, col);
			borderThemeDropHighlight.Visibility = (col >= 0) ? Visibility.Visible : Visibility.Hidden;
		}

		/// <summary>
		/// The getter always returns true; setting the property only raises PropertyChanged so
		/// bindings on it re-evaluate.
		/// </summary>
		public bool DragDropHighlightChanged { get { return true; } set { OnPropertyChanged("DragDropHighlightChanged"); } }

		/// <summary>
		/// Each theme and standard colour button is a drag source. The data is the button and the
		/// point where it was grabbed.
		/// </summary>
		private class ColorDragSourceAdvisor : IDragSourceAdvisor
		{
			private readonly ColorPicker mPicker;

			public ColorDragSourceAdvisor(ColorPicker picker) { mPicker = picker; }

			public UIElement SourceUI { get; set; }

			public DragDropEffects SupportedEffects { get { return DragDropEffects.Copy; } }

			public DataObject GetDataObject(UIElement draggedElt, Point offsetPoint)
			{
				// The Button is stored under its type and the grab offset under Point, which is
				// where GetOffsetPoint reads it back.
				DataObject data = new DataObject(typeof(Button), draggedElt);
				data.SetData(typeof(Point), offsetPoint);
				return data;
			}

			/// <summary>
			/// A dragged theme column may have left its preview in the theme grid.
			/// </summary>
			public void FinishDrag(UIElement draggedElt, DragDropEffects finalEffects)
			{
				// The casts rely on every drag source being a tagged colour Button, and
				// OnWindowLoaded attaches this advisor only to such buttons.
				if (((ColorElementTag)((Button)draggedElt).Tag).GetElmtType() == ColorElementTag.ColorType.ColorTypeTheme)
				{
					mPicker.HighlightDropTargetThemeColumn(-1);
					mPicker.RefreshThemeColorGrid();
				}
			}

			/// <summary>
			/// Dragging starts only from the element the advisor belongs to.
			/// </summary>
			public bool IsDraggable(UIElement dragElt) { return dragElt == SourceUI; }
		}

		/// <summary>
		/// The theme grid, the standard grid and HexPickerSwatch take a dragged colour button.
		/// </summary>
		private class ColorDropTargetAdvisor : IDropTargetAdvisor
		{
			private readonly ColorPicker mPicker;

			public ColorDropTargetAdvisor(ColorPicker picker) { mPicker = picker; }

			public UIElement TargetUI { get; set; }

			/// <summary>
			/// Any data carrying a Button is accepted; DragDropHandler sorts out the source and
			/// target types.
			/// </summary>
			public bool IsValidDataObject(IDataObject obj) { return obj.GetDataPresent(typeof(Button)); }

			public void OnDropCompleted(IDataObject obj, Point dropPoint)
			{
				// The drop target is found by hit-testing the drop point. When no button is there
				// it is null, and DragDropHandler ignores the drop.
				mPicker.DragDropHandler((UIElement)obj.GetData(typeof(Button)), ButtonAt(dropPoint));
			}

			/// <summary>
			/// A theme column over the theme grid previews its move in the grid itself and returns no
			/// adorner, so it is asked again at each move; any other drag shows the dragged colour.
			/// </summary>
			public UIElement GetVisualFeedback(IDataObject obj, ColorElementTag.ColorType wellType)
			{
				Button source = (Button)obj.GetData(typeof(Button));
				ColorElementTag tagSource = (ColorElementTag)source.Tag;
				if (wellType == ColorElementTag.ColorType.ColorTypeTheme && tagSource.GetElmtType() == ColorElementTag.ColorType.ColorTypeTheme)
				{
					// Mouse.GetPosition is not updated while a drag runs; the cursor position is.
					Button btnOver = ButtonAt(TargetUI.PointFromScreen(mPicker.GetMousePosition()));
					if (btnOver != null)
					{
						int col = ((ColorElementTag)btnOver.Tag).GetCol();
						mPicker.UpdateDragDropThemeColors(tagSource.GetCol(), col);
						mPicker.HighlightDropTargetThemeColumn(col);
					}
					return null;
				}
				return new Border { Width = 16, Height = 16, Background = source.Background, BorderBrush = System.Windows.Media.Brushes.Gray, BorderThickness = new Thickness(1) };
			}

			public Point GetOffsetPoint(IDataObject obj) { return (Point)obj.GetData(typeof(Point)); }

			/// <summary>
			/// Leaving the theme grid clears the column preview and its highlight.
			/// </summary>
			public void OnDragLeave()
			{
				if (TargetUI == mPicker.gridThemeColors)
				{
					mPicker.HighlightDropTargetThemeColumn(-1);
					mPicker.RefreshThemeColorGrid();
				}
			}

			/// <summary>
			/// Hit-tests in TargetUI coordinates, then walks up from the hit element to its
			/// enclosing Button.
			/// </summary>
			private Button ButtonAt(Point point)
			{
				return Common.Helper.FindVisualAncestor<Button>(TargetUI.InputHitTest(point) as DependencyObject);
			}
		}

		#endregion

	}
}
