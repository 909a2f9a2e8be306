/*
 * A WPF control that draws a row of script tabs itself in OnRender and handles selecting, closing,
 * renaming and overflow for them with the mouse and keyboard. Tab state lives in mTabs.
 * MeasureTabs splits the available width evenly across the visible tabs and stores each tab's
 * TabStart and TabWidth, which drawing and every mouse hit test then read. A change of selection
 * runs DeactivateTab first, then ActivateTab or HandleTabActivation, which passes the selected
 * script view to the workspace model, re-measures, repaints and raises TabActivated. Init must
 * supply the workspace model first, since activation and rendering call it without a null check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Globalization;
using WindowsUI.Common;

namespace WindowsUI.Scripting
{
	public partial class TabBar : UserControl
	{
		#region Members

		/// <summary>
		/// Height of the tab strip. Tabs are drawn from Height - kTabHeight downward, and
		/// separators run from 0 to kTabHeight.
		/// </summary>
		private const double kTabHeight = 24;
		private const double kGap = 5;
		private const double kLeftBadgeHeight = 15;
		private const double kLeftBadgeWidth = 15;
		private const double kBorderOffset = 1;
		private const double kCloseIconSize = 15;
		private const double kVerticalTextOffset = 2;
		/// <summary>
		/// Upper bound on the evenly divided width in MeasureTabs. Dividing a positive width by a
		/// visible count of zero gives infinity, which this clamps.
		/// </summary>
		private const double kMaxTabWidth = 1000000;

		/// <summary>
		/// Holds the tabs and their active and overflow state. This class indexes it with positions
		/// taken from loops over the visible tabs, such as mRightClickedTabIndex and
		/// mMouseOverTabIndex.
		/// </summary>
		private Tabs mTabs = new Tabs();
		private IEditWorkspaceManagedModel mWorkspaceModel = null;
		/// <summary>
		/// The tab being renamed. While it is non-null, DoRename will not start another rename;
		/// CommitRenamedTab clears it.
		/// </summary>
		private ScriptView mRenameScriptView = null;
		/// <summary>
		/// Fill for the whole bar, replaceable through the BackgroundGradient setter.
		/// </summary>
		private LinearGradientBrush mBackgroundGradient;

		// To support context-menus based on tabs
		private int mRightClickedTabIndex = -1;
		/// <summary>
		/// Position at right-button down, compared with the release position to tell a click from a
		/// drag.
		/// </summary>
		private Point mRightClickStartPoint;
		/// <summary>
		/// Visible position of the tab under the pointer inside the close-button band. It keeps its
		/// last value after the pointer leaves, and buttonCloseTab_Click closes the tab it points
		/// to.
		/// </summary>
		private int mMouseOverTabIndex = -1;

		// To support renaming
		private bool mInRename = false;

		/// <summary>
		/// Whether the bar as a whole is active, set by Activate. OnRender draws the blue strip
		/// under the active tab only when this is true.
		/// </summary>
		private bool mIsActive = false;
		/// <summary>
		/// When set, NewTab first closes the existing preview tab, then registers the new tab as
		/// the model's preview script view.
		/// </summary>
		private bool mIsSpecialTabMode = false;
		#endregion

		#region Events

		/// <summary>
		/// Every event is raised with a new object() as sender and empty EventArgs, so handlers
		/// must query the bar, for example ActiveTab, for state.
		/// </summary>
		public event EventHandler TabActivated;
		public event EventHandler TabDeactivated;
		public event EventHandler TabRenaming;
		public event EventHandler TabRenamed;
		public event EventHandler TabNotRenamed;
		public event EventHandler TabClosing;
		public event EventHandler TabClosed;
		public event EventHandler TabReveal;
		public event EventHandler TabRefresh;

		#endregion

		#region Construction, Initialization and Destruction

		/// <summary>
		/// Builds the default white-to-grey vertical gradient, then hides the overlay buttons and
		/// the rename box until hovering, overflow, a preview tab or a rename shows them.
		/// </summary>
		public TabBar()
		{
			// Initialize the background gradient.
			mBackgroundGradient = new LinearGradientBrush();
			mBackgroundGradient.StartPoint = new Point(0.5, 0f);
			mBackgroundGradient.EndPoint = new Point(0.5, 1);
			mBackgroundGradient.GradientStops.Add(new GradientStop(Colors.White, 0f));
			mBackgroundGradient.GradientStops.Add(new GradientStop(Color.FromRgb(210, 210, 210), 1f));

			// Create and initialize the UI.
			InitializeComponent();

			// We don't start out with an active tab, so hide the close button and banner.
			buttonCloseTab.Visibility = Visibility.Hidden;
			buttonPreviewTab.Visibility = Visibility.Hidden;
			buttonTabOverflow.Visibility = Visibility.Hidden;
			renameTab.Visibility = Visibility.Hidden;
		}

		public bool IsSpecialTabMode
		{
			get
			{
				return mIsSpecialTabMode;
			}
			set
			{
				mIsSpecialTabMode = value;
			}
		}

		/// <summary>
		/// Write-only pass-through to mTabs.
		/// </summary>
		public bool AllowRelayout
		{
			set
			{
				mTabs.AllowRelayout = value;
			}
		}

		/// <summary>
		/// Repaints so the highlight strip appears or disappears at once.
		/// </summary>
		public void Activate(bool isActive)
		{
			mIsActive = isActive;
			this.InvalidateVisual();
		}

		/// <summary>
		/// Must run before any tab is added, selected or drawn.
		/// </summary>
		public void Init (IEditWorkspaceManagedModel workspaceModel)
		{
			mWorkspaceModel = workspaceModel;
		}

		#endregion

		#region ScriptView Mappings

		private string GetKey(ScriptView scriptView)
		{
			return scriptView.Key;
		}

		/// <summary>
		/// Matches by Key rather than by reference, across all tabs including overflowed ones, and
		/// returns the instance the bar already holds. Returns null when no key matches.
		/// </summary>
		public ScriptView FindTab(ScriptView scriptView)
		{
			List<ScriptView> scriptViews = mTabs.GetAllTabs();
			for (int i = 0; i < scriptViews.Count; i++)
			{
				ScriptView sbScriptView = scriptViews[i];
				if (GetKey(sbScriptView) == GetKey(scriptView))
				{
					return sbScriptView;
				}
			}

			return null;
		}

		/// <summary>
		/// Checks only visible tabs, closes the first one the model reports as the preview view
		/// together with its script view, then stops.
		/// </summary>
		public void KillSpecialTab()
		{
			for (int i = 0; i < mTabs.VisibleCount; i++)
			{
				ScriptView sv = mTabs[i];
				if (mWorkspaceModel.IsPreviewScriptView(sv.GetScriptView()))
				{
					DeleteTab(sv, true);
					return;
				}
			}
		}

		/// <summary>
		/// Does nothing, not even adding the tab, when scriptView has no IScriptView. The current
		/// tab is deactivated before the add so TabDeactivated refers to the old tab; activation
		/// runs after MeasureTabs so the new tab already has a position.
		/// </summary>
		public void NewTab(ScriptView scriptView, bool activateTab = true)
		{
			if (mIsSpecialTabMode)
			{
				KillSpecialTab();
			}

			IScriptView sv = scriptView.GetScriptView();
			if (sv != null)
			{
				// The label is copied from the script's name here; RefreshNames re-reads it later.
				scriptView.TabName = sv.GetScript().GetName();

				if (mIsSpecialTabMode)
				{
					mWorkspaceModel.SetPreviewScriptView(sv);
				}

                if (activateTab)
                {
                    // Tell current to deactivate.
                    DeactivateTab(mTabs.ActiveTab);
                }

				mTabs.Add(scriptView);
				MeasureTabs();

                if (activateTab)
                {
                    // Activate the new tab.
                    ActivateTab(scriptView);
                }
			}
		}

		/// <summary>
		/// Raises TabClosing, removes the tab, optionally closes its script view in the model,
		/// re-measures, raises TabClosed, then activates whichever tab mTabs now reports as active.
		/// It does not ask whether the script can close; CloseTab does that.
		/// </summary>
		public void DeleteTab(ScriptView scriptView, bool deleteAssociatedScriptView)
		{
			if (TabClosing != null)
			{
				TabClosing(new object(), new EventArgs());
			}

			mTabs.Remove(scriptView);
			if (deleteAssociatedScriptView)
			{
				mWorkspaceModel.CloseScriptView(scriptView.GetScriptView());
			}
			MeasureTabs();

			if (TabClosed != null)
			{
				TabClosed(new object(), new EventArgs());
			}

			ActivateTab(mTabs.ActiveTab);
		}

		/// <summary>
		/// Raises only TabClosed, not TabClosing, and activates no tab afterwards.
		/// </summary>
		public void DeleteAllTabs()
		{
			mTabs.Clear(mWorkspaceModel);
			MeasureTabs();
			this.InvalidateVisual();

			if (TabClosed != null)
			{
				TabClosed(new object(), new EventArgs());
			}
		}

		public int TabCount
		{
			get
			{
				return mTabs.VisibleCount;
			}
		}

		/// <summary>
		/// Calls HandleTabActivation directly rather than ActivateTab, because mTabs has already
		/// moved the selection.
		/// </summary>
		public void SelectNextTab()
		{
			DeactivateTab(mTabs.ActiveTab);
			mTabs.SelectNextTab();
			this.InvalidateVisual();
			HandleTabActivation(mTabs.ActiveTab);
		}

		public void SelectPreviousTab()
		{
			DeactivateTab(mTabs.ActiveTab);
			mTabs.SelectPreviousTab();
			this.InvalidateVisual();
			HandleTabActivation(mTabs.ActiveTab);
		}

		/// <summary>
		/// Resolves the tab by key. Outside special mode it also clears the model's preview script
		/// view. Returns false, raising no events, when the key is not found.
		/// </summary>
		public bool SelectTab(ScriptView tab)
		{
			ScriptView actualTab = FindTab(tab);
			if (actualTab != null)
			{
				DeactivateTab(mTabs.ActiveTab);
				if (!mIsSpecialTabMode)
				{
					mWorkspaceModel.SetPreviewScriptView(null);
				}
				ActivateTab(actualTab);
				return true;
			}

			return false;
		}

		/// <summary>
		/// A negative ActiveTabIndex means there is no active tab, so the getter returns null.
		/// </summary>
		public ScriptView ActiveTab
		{
			get
			{
				if (mTabs.ActiveTabIndex < 0)
				{
					return null;
				}
				else
				{
					return mTabs.ActiveTab;
				}
			}
		}

		#endregion

		#region Drawing & Tab Layout

		/// <summary>
		/// Reserves 16 pixels for the overflow button while it shows; for example, a width of 800
		/// leaves 784.
		/// </summary>
		private double GetAvailableWidth()
		{
			double availableWidth = this.ActualWidth;
			if (buttonTabOverflow.Visibility == Visibility.Visible)
			{
				// Leave space for the Overflow button.
				availableWidth -= 16d;
			}
			return availableWidth;
		}

		/// <summary>
		/// Measure the tabs based on the width of the entire tab bar.
		/// </summary>
		/// <remarks>
		/// This logic carefully balances off against
		/// the buttonTabOverflow Visibility being Hidden or Visible.
		/// </remarks>
		private void MeasureTabs()
		{
			// Overflow visibility must be set before GetAvailableWidth, which reads it.
			if (mTabs.HasOverflow())
			{
				buttonTabOverflow.Visibility = Visibility.Visible;
			}
			else
			{
				buttonTabOverflow.Visibility = Visibility.Hidden;
			}

			double availableWidth = GetAvailableWidth();

			// Example: 784 / 4 gives 196 each, so tabs start at 0, 196, 392 and 588.
			double width = availableWidth / mTabs.VisibleCount;
			if (width > kMaxTabWidth) width = kMaxTabWidth;

			for (int i = 0; i < mTabs.VisibleCount; i++)
			{
				mTabs[i].TabStart = (i * width);
				mTabs[i].TabWidth = width;
			}
		}

		/// <summary>
		/// Skips drawing at zero width. Each pass re-measures, then draws the background and, for
		/// each visible tab, its fill, highlight, separator, badge and label.
		/// </summary>
		protected override void OnRender(DrawingContext dc)
		{
			if (this.ActualWidth == 0) return;

			base.OnRender(dc);

			MeasureTabs();
			// Hidden first, so it shows only if a preview tab is drawn in this pass.
			buttonPreviewTab.Visibility = Visibility.Hidden;

			// Do the background.
			dc.DrawRectangle(mBackgroundGradient, null, new Rect(new Point(0, 0), new Size(this.ActualWidth, this.ActualHeight)));
			
			// Construct the gradients for the active view border.
			LinearGradientBrush offBrush = new LinearGradientBrush();
			offBrush.StartPoint = new Point(0.5, 0f);
			offBrush.EndPoint = new Point(0.5, 1);
			offBrush.GradientStops.Add(new GradientStop(Color.FromRgb(221, 221, 221), 0f));
			offBrush.GradientStops.Add(new GradientStop(Color.FromRgb(208, 208, 208), 1f));

			LinearGradientBrush onBrush = new LinearGradientBrush();
			onBrush.StartPoint = new Point(0.5, 0f);
			onBrush.EndPoint = new Point(0.5, 1);
			onBrush.GradientStops.Add(new GradientStop(Color.FromRgb(204, 204, 204), 0f));
			onBrush.GradientStops.Add(new GradientStop(Color.FromRgb(176, 176, 176), 1f));

			LinearGradientBrush gradient = new LinearGradientBrush();
			gradient.StartPoint = new Point(0.5, 0f);
			gradient.EndPoint = new Point(0.5, 1);
			gradient.GradientStops.Add(new GradientStop(Color.FromRgb(161, 161, 161), 0f));
			gradient.GradientStops.Add(new GradientStop(Color.FromRgb(103, 103, 103), 1f));

			// Declare Brushes & Fonts
			LinearGradientBrush onBackground = offBrush;
			LinearGradientBrush offBackground = onBrush;
			SolidColorBrush offText = new SolidColorBrush(Colors.Black);

			SolidColorBrush isactive = new SolidColorBrush(Colors.Black);
			if (mIsActive)
			{
				isactive = new SolidColorBrush(Colors.White);
			}

			// Draw each tab
			List<ScriptView> visibleViews = mTabs.GetVisibleTabs();
			for (int ii = 0; ii < visibleViews.Count; ii++)
			{
				ScriptView view = visibleViews[ii];

				LinearGradientBrush background = offBackground;
				if (view.IsActive)
				{
					background = onBackground;
				}

				SolidColorBrush text = offText;
				Pen pen = new Pen();
				pen.Brush = gradient;
				pen.Thickness = 1.0;

				// Internal lite gray background
				Point location = new Point(view.TabStart + 0.5, this.Height - kTabHeight);
				dc.DrawRectangle(background, null, new Rect(location, new Size(Math.Floor(view.TabWidth), kTabHeight)));

				// Draw highlight indicator if active.
				if (mIsActive && view.IsActive)
				{
					SolidColorBrush indicatorBrush = new SolidColorBrush(Color.FromRgb(51, 153, 255));
					// Fixed at y = 20 and 4 pixels tall, which is the bottom of a 24-pixel tab
					// whose top is at 0.
					dc.DrawRectangle(indicatorBrush, null, new Rect(new Point(location.X, 20d), new Size(view.TabWidth, 4d)));
				}

				// Draw the right separator
				double right = Math.Floor(view.TabStart + view.TabWidth) + 0.5;
				dc.DrawLine(pen, new Point(right, 0), new Point(right, kTabHeight));

				// Do the name & file type label.
				string name = view.TabName;
				// The label is inset by kGap (5) and lowered by kVerticalTextOffset (2).
				location.X += kGap;
				location.Y += kVerticalTextOffset;

				FormattedText fnLabel = new FormattedText(
					name,
					CultureInfo.GetCultureInfo("en-us"),
					FlowDirection.LeftToRight,
					new Typeface("Segoe UI"),
					12,
					text);

				fnLabel.Trimming = TextTrimming.CharacterEllipsis;
				fnLabel.MaxLineCount = 1;
				// Starts 10 below the tab width and shrinks for the badge and close icon, with the
				// ellipsis taking the overflow. Example: 196 gives 186; a dirty tab gives 166; a
				// hovered tab with the close button showing gives 151.
				fnLabel.MaxTextWidth = view.TabWidth - 10;

				// Check the model - if it's been modified.
				IScript script = view.GetScriptView().GetScript();
				Boolean dirty = script.IsDirty();
				Boolean isPreviewTab = mWorkspaceModel.IsPreviewScriptView(view.GetScriptView());

				if (dirty)
				{
					BitmapImage Icon = new BitmapImage(new Uri("pack://application:,,,/WindowsUI;Component/Scripting/Icons/ScriptModified.png", UriKind.Absolute));
					// Badge top is floor((24 - 15) / 2) = 4.
					dc.DrawImage(Icon, new Rect(new Point(location.X, Math.Floor((kTabHeight - kLeftBadgeHeight) / 2)), new Size(kLeftBadgeWidth, kLeftBadgeHeight)));
				}

				if (isPreviewTab)
				{
					buttonPreviewTab.SetValue(Canvas.LeftProperty, location.X);
					buttonPreviewTab.Tag = new BitmapImage(new Uri("./Icons/PreviewTab.png", UriKind.Relative));
					buttonPreviewTab.Visibility = Visibility.Visible;				
				}

				// The dirty and preview badges share one slot, so the label shifts by 20 only once
				// even when both apply.
				if (dirty || isPreviewTab)
				{
					location.X += kGap + kLeftBadgeWidth;
					fnLabel.MaxTextWidth -= kGap + kLeftBadgeWidth;
				}

				// Room for the close icon is taken only on the hovered tab while the button shows.
				if (mMouseOverTabIndex == ii && buttonCloseTab.Visibility == Visibility.Visible)
				{
					fnLabel.MaxTextWidth -= kCloseIconSize;
				}

				// Draw the text label.
				dc.DrawText(fnLabel, location);
			}
		}

		public LinearGradientBrush BackgroundGradient
		{
			set
			{
				mBackgroundGradient = value;
				this.InvalidateVisual();
			}
		}

		#endregion

		#region Tab Management

		/// <summary>
		/// Only raises TabDeactivated, and only for a non-null tab; mTabs is not changed here.
		/// </summary>
		private void DeactivateTab(ScriptView tab)
		{
			if (tab != null && TabDeactivated != null)
			{
				TabDeactivated(new object(), new EventArgs());
			}
		}

		/// <summary>
		/// Raises TabActivated even when tab is null, though the model is only updated for a real
		/// tab.
		/// </summary>
		private void HandleTabActivation(ScriptView tab)
		{
			if (tab != null)
			{         
				mWorkspaceModel.SetSelectedScriptView(tab.GetScriptView());
			}

			MeasureTabs();
			this.InvalidateVisual();

			if (TabActivated != null)
			{
				TabActivated(new object(), new EventArgs());
			}
		}

		/// <summary>
		/// Uses the tab mTabs.ActivateTab returns, not sv itself, for the follow-up work.
		/// </summary>
		private void ActivateTab(ScriptView sv)
		{
			ScriptView tab = mTabs.ActivateTab(sv);
			HandleTabActivation(tab);
		}

		#endregion

		#region Event Handling

		/// <summary>
		/// WidthChanged runs first so the overflow state is current before MeasureTabs reads
		/// HasOverflow.
		/// </summary>
		private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// Notify the tabs that the bar's width has changed and
			// let it recompute overflow, etc.
			mTabs.WidthChanged(this.ActualWidth);

			// Re-measure the tabs based on the changes
			MeasureTabs();

			// Update the UI.
			this.InvalidateVisual();
		}

		/// <summary>
		/// Bounds are inclusive, so a shared edge hits the earlier tab. Clicking the tab that is
		/// already active does nothing.
		/// </summary>
		private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Point location = e.GetPosition(this);

			List<ScriptView> visibleViews = mTabs.GetVisibleTabs();
			for (int i = 0; i < visibleViews.Count; i++)
			{
				ScriptView sv = visibleViews[i];

				if (location.X >= sv.TabStart && location.X <= sv.TabStart + sv.TabWidth && mTabs.ActiveTab != sv)
				{
					DeactivateTab(mTabs.ActiveTab);
					ActivateTab(sv);

					break;
				}
			}
		}

		private void UserControl_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			mRightClickStartPoint = e.GetPosition(this);
		}

		private void UserControl_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
		{
			Point releasePoint = e.GetPosition(this);
			Vector dragDistance = mRightClickStartPoint - releasePoint;

			// Counts as a click only if the pointer moved less than the system drag thresholds on
			// both axes.
			if (Math.Abs(dragDistance.X) < SystemParameters.MinimumHorizontalDragDistance &&
				Math.Abs(dragDistance.Y) < SystemParameters.MinimumVerticalDragDistance)
			{
				List<ScriptView> visibleViews = mTabs.GetVisibleTabs();
				for (int i = 0; i < visibleViews.Count; i++)
				{
					ScriptView sv = visibleViews[i];

					if (releasePoint.X >= sv.TabStart && releasePoint.X <= sv.TabStart + sv.TabWidth)
					{
						// Stored for the context-menu handlers, which read
						// mTabs[mRightClickedTabIndex].
						mRightClickedTabIndex = i;
						ContextMenu menu = (ContextMenu)this.Resources["TabContextMenu"];

						// Set the state of the "Check for Problems" menu item.
						MenuItem checkForProblemsMenuItem = Helper.FindMenuItemByTag(menu, "CheckForProblems");
						if (checkForProblemsMenuItem != null)
						{
							// Enabled according to the script's HasAccess.
							checkForProblemsMenuItem.IsEnabled = mTabs[mRightClickedTabIndex].GetScriptView().GetScript().HasAccess();
						}

						menu.StaysOpen = false;
						menu.IsOpen = true;
						break;
					}
				}
			}
		}

		/// <summary>
		/// Acts on the tab stored at the last right-click and asks the script first through
		/// CloseTab.
		/// </summary>
		private void menuContextCloseTab_Click(object sender, RoutedEventArgs e)
		{
			ScriptView sv = mTabs[mRightClickedTabIndex];
			CloseTab(sv);
		}

		/// <summary>
		/// Removes the tab without closing its script view, so the model can reopen that view in a
		/// secondary window.
		/// </summary>
		private void menuContextMoveTabToNewWindow_Click(object sender, RoutedEventArgs e)
		{
			ScriptView sv = mTabs[mRightClickedTabIndex];
			DeleteTab(sv, false);
			mWorkspaceModel.CreateSecondaryWindow(sv.GetScriptView());
		}

		private void menuContextRevealInScriptList_Click(object sender, RoutedEventArgs e)
		{
			ScriptView sv = mTabs[mRightClickedTabIndex];
			sv.GetScriptView().RevealInTree();

			if( TabReveal != null )
			{
				TabReveal(new object(), new EventArgs());
			}
		}

		private void menuContextRenameTab_Click(object sender, RoutedEventArgs e)
		{
			DoRename(mTabs[mRightClickedTabIndex]);
		}

		/// <summary>
		/// Marks the tab, has the model compute step indexes for its script, and raises TabRefresh
		/// so the host can redraw.
		/// </summary>
		private void menuContextCheckForProblems_Click(object sender, RoutedEventArgs e)
		{
			var sv = mTabs[mRightClickedTabIndex];
			sv.HighlightProblems = true;
			mWorkspaceModel.ComputeStepIndexesForScript(sv.GetScriptView());
			if (TabRefresh != null)
			{
				TabRefresh(new object(), new EventArgs());
			}
		}

		public void RenameActiveTab()
		{
			DoRename(mTabs.ActiveTab);
		}

		/// <summary>
		/// Runs only when no rename is open and the script's StartEditing succeeds. It then places
		/// renameTab over the label, shifted past the dirty badge. Example: start 196, width 196
		/// and dirty give a left of 217 and a box width of 174.
		/// </summary>
		private void DoRename(ScriptView sv)
		{
			if (mRenameScriptView != null) return;

			if (sv.GetScript().StartEditing())
			{
				if (TabRenaming != null)
				{
					TabRenaming(new object(), new EventArgs());
				}

				mRenameScriptView = sv;
				double start = sv.TabStart;
				double width = sv.TabWidth;

				if (sv.GetScriptView().GetScript().IsDirty())
				{
					start += kGap + kLeftBadgeWidth;
					width -= kGap + kLeftBadgeWidth;
				}

				renameTab.SetValue(Canvas.LeftProperty, start + kBorderOffset);
				renameTab.Width = width - 2;
				renameTab.Text = sv.TabName;
				// Changing UndoLimit clears the text box's undo queue, so Ctrl+Z cannot bring back
				// an earlier rename's text; -1 means no limit.
				renameTab.UndoLimit = 0;
				renameTab.UndoLimit = -1;	// Re-enable the limit.
				renameTab.SelectAll();
				renameTab.Visibility = Visibility.Visible;

				Keyboard.Focus(renameTab);
			}
		}

		/// <summary>
		/// Return commits and Escape cancels, both marked handled. Ctrl+W commits but leaves the
		/// key unhandled so the shortcut still runs.
		/// </summary>
		private void renameTab_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				e.Handled = true;
				CommitRenamedTab(true);
			}
			else if (e.Key == Key.Escape)
			{
				e.Handled = true;
				CommitRenamedTab(false);
			}
			else if (e.Key == Key.W && Keyboard.Modifiers == ModifierKeys.Control)
			{
				// Tests have failed because of Ctrl-W was not able to
				// commit the rename of the tabs.  Make sure to commit.
				CommitRenamedTab(true);
			}
		}

		/// <summary>
		/// Hides the box. A rename is attempted only when committing with non-empty, changed text.
		/// In every case the script's edit is aborted, the field is cleared, and TabNotRenamed or
		/// TabRenamed is raised. Committing with empty text, or with no rename open, raises
		/// TabRenamed.
		/// </summary>
		public void CommitRenamedTab(bool doCommit)
		{
			if (renameTab.Visibility == System.Windows.Visibility.Collapsed)
				return;

			bool rejectChanges = !doCommit;

			// Hide the rename box
			renameTab.Visibility = Visibility.Hidden;

			if (!mInRename && mRenameScriptView != null)
			{
				if (doCommit)
				{
					if (renameTab.Text.Length > 0)
					{
						if (mRenameScriptView.TabName == renameTab.Text)
						{
							rejectChanges = true;
						}
						else
						{
							// Set around SetName so a nested call, for example from a focus
							// change, skips this branch.
							mInRename = true;

							// ScriptView.SetName may cause the script model to go away.
							if (mRenameScriptView.SetName(renameTab.Text))
							{
								// The logic that performs the rename puts the workspace
								// into an editing mode.  Call the EndEdit method to
								// continue forward with the model.
								//
                                // We are getting a a race condition where the mRenameScriptView gets set to null
                                // before we run the code below. By repeating checking for non-null it makes sure
                                // that we don't crash here.
                                if (mRenameScriptView != null)
                                {
                                    // Checked again because mRenameScriptView can become null
                                    // during SetName.
                                    mRenameScriptView.TabName = renameTab.Text;
                                    this.InvalidateVisual();
                                }
							}
							else
							{
								rejectChanges = true;
							}

							mInRename = false;
						}
					}
				};
			}

            // Ends the edit started by StartEditing in DoRename, whatever the outcome.
            if (mRenameScriptView != null)
                mRenameScriptView.GetScript().AbortEditing();

			mRenameScriptView = null;

			if (rejectChanges)
			{
				if (TabNotRenamed != null)
				{
					TabNotRenamed(new object(), new EventArgs());
				}
			}
			else
			{
				// Notify the container that this was committed.
				if (TabRenamed != null)
				{
					TabRenamed(new object(), new EventArgs());
				}
			}
		}

		/// <summary>
		/// Losing focus commits the pending rename.
		/// </summary>
		private void renameTab_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			// Prevent this method from being called twice because committing the rename will set
			// the visibility.
			if (renameTab.Visibility != Visibility.Collapsed)
				CommitRenamedTab(true);
		}

		private void renameTab_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
		{
			// Handling the preview event keeps the right-button release from reaching the bar's
			// context-menu handler.
			e.Handled = true;
		}

		private void renameTab_PreviewKeyUp(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Apps)
			{
				// Swallows the context-menu key while the rename box has focus.
				e.Handled = true;
			}
		}

		/// <summary>
		/// Re-reads names for visible tabs only and does not repaint.
		/// </summary>
		public void RefreshNames()
		{
			for (int i = 0; i < mTabs.VisibleCount; i++)
			{
				mTabs[i].TabName = mTabs[i].GetScriptView().GetScript().GetName();
			}
		}

		/// <summary>
		/// Removes every tab, overflowed ones included, whose key matches none of the given views;
		/// an empty array removes all tabs. Deletion waits until after the scan because DeleteTab
		/// changes the collection. Each removal also closes the script view and raises the close
		/// events.
		/// </summary>
		public void ValidateTabs(IScriptView[] scriptViews)
		{
			bool found = false;
			List<ScriptView> doomedTabs = new List<ScriptView>();                       
			List<ScriptView> tabs = mTabs.GetAllTabs();
			foreach (ScriptView tab in tabs)
			{
				foreach (IScriptView scriptView in scriptViews)
				{
					if (GetKey(tab) == scriptView.GetKey())
					{
						found = true;
						break;
					}
					else
					{
						found = false;
					}
				}

				if (!found) doomedTabs.Add(tab);
			}

			foreach (ScriptView tab in doomedTabs)
			{
				DeleteTab(tab, true);
			}
		}

		private void UserControl_MouseMove(object sender, MouseEventArgs e)
		{
			double horizontalOffset = 4.5;
			Point location = e.GetPosition(this);
			// With Height 24 the band runs from 4.5 to 19.5.
			double top = this.Height - kTabHeight + horizontalOffset;

			if (location.Y >= top && location.Y <= top + kCloseIconSize)
			{
				List<ScriptView> visibleViews = mTabs.GetVisibleTabs();
				for (int i = 0; i < visibleViews.Count; i++)
				{
					ScriptView sv = visibleViews[i];
					double borderX = sv.TabStart + sv.TabWidth;

					if (location.X >= sv.TabStart && location.X <= sv.TabStart + sv.TabWidth)
					{
						mMouseOverTabIndex = i;
						// Example: a tab spanning 196 to 392 puts the button at 392 - 15 - 4.5 =
						// 372.5.
						buttonCloseTab.SetValue(Canvas.LeftProperty, borderX - kCloseIconSize - horizontalOffset);
						buttonCloseTab.Tag = new BitmapImage(new Uri("./Icons/CloseTab.png", UriKind.Relative));
						buttonCloseTab.Visibility = Visibility.Visible;
						this.InvalidateVisual();
						return;
					}
				}
			}

			// Outside the band the button hides; every move repaints.
			buttonCloseTab.Visibility = Visibility.Hidden;
			this.InvalidateVisual();
		}

		private void UserControl_MouseLeave(object sender, MouseEventArgs e)
		{
			// Hides without repainting, so a label may keep its shortened width until the next
			// redraw.
			buttonCloseTab.Visibility = Visibility.Hidden;
		}

		private void CloseTab(ScriptView view)
		{
			// Nothing happens if the script refuses to close.
			if (view.GetScript().CanClose())
			{
				DeleteTab(view, true);
			}
		}

		/// <summary>
		/// TabClosing and TabClosed are raised even when the model refuses. keepTab is activated
		/// only on success.
		/// </summary>
		private void CloseAllTabsButOne(ScriptView keepTab)
		{
			// Notify listeners that tabs are closing.
			if (TabClosing != null)
			{
				TabClosing(new object(), new EventArgs());
			}

			bool success = mWorkspaceModel.CanCloseAllScripts(keepTab.GetScriptView());
			if (success)
			{
				List<ScriptView> tabs = mTabs.GetAllTabs();
				// The explicit type argument selects LINQ's Enumerable.Reverse, which yields in
				// reverse order, instead of List<T>.Reverse, which reverses in place and returns
				// nothing.
				foreach (ScriptView view in tabs.Reverse<ScriptView>())
				{
					if (view != keepTab)
					{
						mTabs.Remove(view);
						mWorkspaceModel.CloseScriptView(view.GetScriptView());
					}
				}
			}

			if (TabClosed != null)
			{
				// Notify listeners that the tabs were closed.
				TabClosed(new object(), new EventArgs());
			}

			if (success)
			{
				ActivateTab(keepTab);
			}
		}

		/// <summary>
		/// Commits any pending rename first. Holding Left Alt keeps the hovered tab and closes all
		/// the others.
		/// </summary>
		private void buttonCloseTab_Click(object sender, RoutedEventArgs e)
		{
			buttonCloseTab.Visibility = Visibility.Hidden;

			// If any of the tabs are in a rename state, commit that change;
			CommitRenamedTab(true);

			ScriptView keepTab = mTabs[mMouseOverTabIndex];
			if (Keyboard.IsKeyDown(Key.LeftAlt))
			{
				CloseAllTabsButOne(keepTab);
			}
			else
			{
				CloseTab(keepTab);
			}
		}

		/// <summary>
		/// Rebuilds the menu on each open. Underscores are doubled so WPF shows them instead of
		/// treating them as access-key markers.
		/// </summary>
		private void buttonTabOverflow_Click(object sender, RoutedEventArgs e)
		{
			ContextMenu menu = (ContextMenu)this.Resources["TabOverflowContextMenu"];
			menu.StaysOpen = false;

			List<ScriptView> overflowTabs = mTabs.GetOverflowTabs();

			menu.Items.Clear();
			foreach (ScriptView sbView in overflowTabs)
			{
				MenuItem mnuItem = new MenuItem();
				mnuItem.Header = sbView.GetScript().GetName().Replace("_", "__");
				mnuItem.Click += new RoutedEventHandler(Overflow_ItemClicked);
				mnuItem.Tag = sbView;

				// A check mark appears only on a listed tab that is active and not overflowed.
				if (!sbView.Overflow && sbView.IsActive)
				{
					mnuItem.IsChecked = true;
				}

				menu.Items.Add(mnuItem);
			}

			menu.IsOpen = true;
		}

		/// <summary>
		/// Also records mRightClickedTabIndex; DoRename's guard stops a second rename when an edge
		/// hits two tabs.
		/// </summary>
		private void UserControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			Point location = e.GetPosition(this);

			List<ScriptView> visibleViews = mTabs.GetVisibleTabs();
			for (int i = 0; i < visibleViews.Count; i++)
			{
				ScriptView sv = visibleViews[i];

				if (location.X >= sv.TabStart && location.X <= sv.TabStart + sv.TabWidth)
				{
					mRightClickedTabIndex = i;

					DoRename(mTabs[i]);
					e.Handled = true;
				}
			}
		}

		private void Overflow_ItemClicked(object sender, EventArgs e)
		{
			MenuItem mnuItem = sender as MenuItem;
			ScriptView sv = mnuItem.Tag as ScriptView;

			// Already-active tabs are left alone, so no events fire.
			if (!sv.IsActive)
			{
				DeactivateTab(mTabs.ActiveTab);
				ActivateTab(sv);
			}
		}

		private void buttonPreviewTab_Click(object sender, RoutedEventArgs e)
		{
			// Clears only the model's preview script view; this handler neither repaints nor
			// removes the tab.
			mWorkspaceModel.SetPreviewScriptView(null);
		}

		#endregion
	}
}
