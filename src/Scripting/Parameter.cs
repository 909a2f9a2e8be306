/*
 * Wraps one script step parameter for display and editing inside a step's fabric item. RenderTo
 * appends the label, the value and a "; " separator to the item, and makes the value either a
 * plain Run or a clickable Hyperlink. Clicking that hyperlink calls Activate, which selects the
 * step, brackets the edit with undo snapshots and dispatches by parameter type to a toggle, a
 * dialog, an inline calc widget or a list popup. The setters forward to the underlying parameter
 * and notify the step only on a real change. The TextBlock exposed as UIElement is shared state:
 * the calc widget path saves and later restores its width, its background and the fabric item's
 * last-line width.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows;
using System.Windows.Media;
using WindowsUI.Common;

namespace WindowsUI.Scripting
{
    public class Parameter
    {
        private IScriptStepParameter mParameter;
        private ScriptStep mStep;
        private Inline mInlineParam;
        private bool mIsHyperlink;
        private bool mIsFirst;
        private bool mIsLast;
        private bool mCalcWidgetShown;
        public bool CalcWidgetShown
        {
            get { return mCalcWidgetShown; }
            set { mCalcWidgetShown = value; }
        }
        /// <summary>
        /// Holds the value inline built by RenderTo. Character-ellipsis trimming shortens the text
        /// once ShowCalcWidget gives it a fixed width.
        /// </summary>
        private TextBlock mUIElement = new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis };
        /// <summary>
        /// NaN is WPF's automatic width, so a restore with no earlier save leaves the TextBlock
        /// auto-sized.
        /// </summary>
        private double mSavedUIElementWidth = double.NaN;
        private Brush mSavedUIElementBackground = Brushes.Transparent;
        private double mSavedLastLineWidth;
        public Parameter(IScriptStepParameter parameter, ScriptStep step)
        {
            mParameter = parameter;
            mStep = step;
        }
        public IScriptStepParameter GetIScriptStepParameter()
        {
            return mParameter;
        }
        public IEditWorkspaceManagedModel GetWorkspaceModel()
        {
            return mParameter.GetWorkspaceModel();
        }
        public ICalcModel GetCalcModel()
        {
            return mParameter.GetCalcModel();
        }
        public int GetListIndex()
        {
            return mParameter.GetListIndex();
        }
        public bool SetListIndex(int index)
        {
            // The step's ValueChanged runs only when the underlying parameter reports that the
            // index actually changed.
            bool valueChanged = mParameter.SetListIndex(index);
            if (valueChanged)
            {
                mStep.ValueChanged();
            }
            return valueChanged;
        }
        public void RenderTo(FabricItem fi, bool isDisabled, bool isReadOnly, bool isHighContrast)
        {
            SolidColorBrush debugOutline = new SolidColorBrush(mStep.GetColor());
            // set the color of the parameter fields in the step
            SolidColorBrush paramBrush = new SolidColorBrush(mParameter.GetColor());
            // In high contrast both brushes become the system window-text brush, so the text
            // follows the system theme.
            if (isHighContrast)
            {
                debugOutline = SystemColors.WindowTextBrush;
                paramBrush = SystemColors.WindowTextBrush;
            }
            // An optional label parameter shows only its label, with no trailing colon and no
            // value.
            bool isOptionalLabel = (mParameter.GetParameterType() == ParameterType.kLabel) &&
                mParameter.IsOptional();
            // see if the label for this parameter needs to be shown
            String paramLabel = mParameter.GetLabel();
            if (paramLabel.Length > 0)
            {
                // Every ampersand is removed, so a label "Field &Name" is shown as "Field Name:".
                paramLabel = paramLabel.Replace("&", "");
                String fullLabel = paramLabel;
                if (!isOptionalLabel)
                {
                    fullLabel = fullLabel + ":";
                }
                Run rlabel = new Run(fullLabel);
                rlabel.Foreground = paramBrush;
                fi.AddRun(rlabel, fullLabel, false, false);
            }

            if (!isOptionalLabel)
            {
                string paramAsString = mParameter.GetValue();
                // in case there is a newline embedded in here, we gotta get rid of it
                paramAsString = paramAsString.Replace("\n", " ");
                // Replacing each character separately keeps the value on one line. For example,
                // "a\r\nb" becomes "a  b" with two spaces.
                paramAsString = paramAsString.Replace("\r", " ");
                // the text part of the value may be long,
                // and in that case, truncate the text
                int MAX_LENGTH = 2048;
                if (paramAsString.Length > MAX_LENGTH)
                {
                    // Values longer than 2048 characters are cut to their first 2048, and this cut
                    // text is also what AddParam receives.
                    paramAsString = paramAsString.Substring(0, MAX_LENGTH);
                }

                // if this is just a reference/label or a disabled/readonly parameter
                if (isReadOnly || GetStep().IsObsolete() || (GetParameterType() == ParameterType.kLabel))
                {
                    // Read-only parameters, parameters of obsolete steps and label parameters get
                    // a plain Run with no click handler. Activate can't be reached from them, and
                    // mIsHyperlink stays false.
                    mInlineParam = new Run(paramAsString);
                    // tack on the colors we want it
                    (mInlineParam as Run).Foreground = paramBrush;
                }
                else // make it a hyperlink so we can activate whatever UI thing it needs
                {
                    // ActivateUI and ShowCalcWidget both check this flag, so only hyperlink
                    // parameters can be edited.
                    mIsHyperlink = true;
                    // A parameter that is not specified shows a double space.
                    if (!mParameter.IsSpecified())
                    {
                        // Two spaces give the hyperlink visible, clickable text when there is no
                        // value.
                        paramAsString = "  ";
                    }
                    mInlineParam = new Hyperlink(new Run(paramAsString));
                    // turn off the underline since it covers the first character and looks stupid
                    (mInlineParam as Hyperlink).TextDecorations = null;
                    (mInlineParam as Hyperlink).Foreground = paramBrush;
                    // Highlight required parameters that are not specified.
                    if (mParameter.IsRequired() && !mParameter.IsSpecified())
                    {
                        // This light red background marks a required parameter that has no value.
                        // SaveUIElementProperties captures it, and ShowCalcWidget turns it
                        // transparent while editing.
                        mUIElement.Background = new SolidColorBrush(Color.FromRgb(255, 228, 226));
                    }
                    // A click passes the Hyperlink as sender, and Activate relies on a non-null
                    // sender to tell a click apart from the calc badge.
                    mInlineParam.AddHandler(Hyperlink.ClickEvent, new RoutedEventHandler(Activate));
                }
                mUIElement.Inlines.Add(mInlineParam);
                mUIElement.Foreground = mInlineParam.Foreground;

                fi.AddParam(this, paramAsString);
            }
            // Every parameter except the one flagged IsLast is followed by "; ". The separator
            // uses the parameter brush for disabled, obsolete or high-contrast steps, and black
            // otherwise.
            if (!IsLast)
            {
                String sep = "; ";
                Run r = new Run(sep);
                if (!mStep.IsEnabled() || mStep.IsObsolete() || isHighContrast == true)
                {
                    r.Foreground = paramBrush;
                }
                else
                {
                    r.Foreground = new SolidColorBrush(Colors.Black);
                }
                fi.AddRun(r, sep, true, false);
            }
        }

        public void ToolTipVisibility(Visibility visibility)
        {
            if (null != mUIElement)
            {
                if (mParameter.IsSpecified())
                {
                    // The tooltip shows the full, untruncated value and is set only for specified
                    // parameters. An Int32.MaxValue show duration keeps it open while the pointer
                    // stays.
                    mUIElement.ToolTip = new ToolTip
                    {
                        Content = mParameter.GetValue(),
                        Visibility = visibility
                    };
                    mUIElement.SetValue(ToolTipService.ShowDurationProperty, Int32.MaxValue);
                }
            }
        }

        public Fabric GetFabric()
        {
            return mStep.GetScript().GetFabric();
        }

        public DBDataType GetDataType()
        {
            return mParameter.GetDataType();
        }

        public bool IsFirst
        {
            get { return mIsFirst; }
            set { mIsFirst = value; }
        }

        public bool IsLast
        {
            get { return mIsLast; }
            set { mIsLast = value; }
        }

		/// <summary>
		/// Climbs Parent links through content elements such as Hyperlink and Run until it reaches
		/// a FrameworkElement, normally the hosting TextBlock. It returns null if the chain ends on
		/// anything else.
		/// </summary>
		private static FrameworkElement FindAncestor(object element)
        {
            while (element is FrameworkContentElement)
                element = (element as FrameworkContentElement).Parent;
            return element as FrameworkElement;
        }

        public void ActivateUI()
        {
            if (IsHyperlink)
            {
                // The Hyperlink is passed as sender, so a calc parameter opens the inline widget
                // here rather than the dialog used by the badge.
                Activate(mInlineParam as Hyperlink, null);
            }
        }

        /// <summary>
        /// Just save off copies of UIElement props so they can be restored later if the CalcWidget is
        /// triggered from a popup.
        /// </summary>
        public void SaveUIElementProperties()
        {
            // Must run before ShowCalcWidget changes the width and background, or
            // RestoreUIElementProperties would put back the edited values.
            mSavedUIElementBackground = UIElement.Background;
            mSavedUIElementWidth = UIElement.Width;
            // Save off this boundary width value so we can restore after popup has concluded.
            mSavedLastLineWidth = mStep.StepFabricItem.LastLineWidth;
        }

        /// <summary>
        /// Basically resets UIElement to whatevber we had before the calcWidget appeared.
        /// </summary>
        public void RestoreUIElementProperties()
        {
            UIElement.Background = mSavedUIElementBackground;
            UIElement.Width = mSavedUIElementWidth;
            mStep.StepFabricItem.LastLineWidth = mSavedLastLineWidth;
        }
        private void ShowCalcWidget()
        {
            // Test if we can start editing on this parameter
            if (!mParameter.StartEditing())
            {
                // StartEditing is asked before the hyperlink check. A refusal means no widget
                // appears.
                return;
            }
            // Makes sure the parameter is a Hyperlink
            if (!IsHyperlink)
                return;

            // Create the calcwidget object from parameter
            CalcWidget calcWidget = new CalcWidget(this);
            calcWidget.Owner = System.Windows.Window.GetWindow(GetFabric());

            Fabric fabric = GetFabric();
            // Get the fabric and fabric item and make sure they are in view
            FabricItem fabricItem = GetStep().StepFabricItem;
            // Scrolling into view first makes the screen positions measured below match the
            // on-screen location of the parameter.
            fabric.ScrollIntoView(fabricItem);

            SaveUIElementProperties();

            // Prepare to fire up the widget.
            Rect rectInterior = GetBoundingRectangle(UIElement);
            // The top-left corner sits one pixel above the TextBlock's top. GetBoundingRectangle
            // returns an empty Rect if a widget is already shown or the TextBlock has no measured
            // size, and then the TextBlock origin is used.
            Point screenTopLeft = UIElement.PointToScreen(new Point(rectInterior.Location.X, rectInterior.Location.Y - 1));
            Point screenTopRight = fabric.PointToScreen(new Point(fabric.GetAdjustedFabricWidth(true), 0));
            screenTopLeft = Helper.AdjustForDPI(screenTopLeft, calcWidget.Owner);
            screenTopRight = Helper.AdjustForDPI(screenTopRight, calcWidget.Owner);

            Double calcBoxHeight = calcWidget.textBox.Height + calcWidget.calcCompletionGrid.Height;

            calcWidget.Left = screenTopLeft.X - calcWidget.textBox.Margin.Left;

            // Width kept free on the right for the closing brace, a space, the plus icon and
            // padding.
            double reservedRightWidth = FabricItem.RightSquareBraceWidth +
                FabricItem.SpaceWidth + fabricItem.PlusIcon.Width + FabricItem.FabricPaddingRight;
            double totalAvaliableCalcSpace = screenTopRight.X - screenTopLeft.X;

            // For example, 500 of available space, 60 reserved and an overhead of 10 give a widget
            // width of 450 and a TextBlock width of 440. If the available space does not exceed
            // the reserved width, no widget is shown and CalcWidgetShown stays false.
            if (totalAvaliableCalcSpace > reservedRightWidth)
            {
                // Tada.  Width of calcWidget is calculated here.
                calcWidget.Width = totalAvaliableCalcSpace - reservedRightWidth + calcWidget.HorizontalOverhead();
                UIElement.Width = calcWidget.Width - calcWidget.HorizontalOverhead();
                UIElement.Background = Brushes.Transparent;
                fabricItem.LastLineWidth = fabric.GetAdjustedFabricWidth(false) - fabricItem.PlusIcon.Width - FabricItem.FabricPaddingRight;

                // The bottom of calcBox goes deeper than the screen so show results box above UIElement space.
                if ((screenTopLeft.Y + calcBoxHeight) > SystemParameters.WorkArea.Height)
                {
                    // The widget would extend below the work area, so the completion UI goes above
                    // and Top is set to keep the text box level with the parameter line.
                    calcWidget.InvertCompletionUI(false);

                    // This gets the textBox lined up with the calcResults UI.
                    calcWidget.Top = (screenTopLeft.Y - calcWidget.Height) +
                        calcWidget.textBox.Margin.Top + calcWidget.textBox.Height;
                }
                else
                {
                    calcWidget.InvertCompletionUI(true);
                    calcWidget.Top = screenTopLeft.Y - calcWidget.textBox.Margin.Top;
                }

                fabric.ShowCalcWidget(calcWidget);
                // While this is true, GetBoundingRectangle returns an empty Rect for this
                // parameter.
                CalcWidgetShown = true;
            }
        }
        public void Activate(object sender, RoutedEventArgs args)
        {
			// Perform really basic checks to see if we can interact with the
			// workspace.
			var workspaceModel = mParameter.GetWorkspaceModel();
			// A null workspace model does not block interaction; only a model that says it can't
			// interact stops activation.
			if(workspaceModel != null && !(workspaceModel.CanInteract()))
			{
				return;
			}

			// Brings the currently selected step to the fore.
			mStep.GetScript().GetFabric().SelectedIndex = mStep.Index;
            mStep.Select();

            // Always Save a snap-shot when a parameter is starting to change ...
            mStep.GetScript().SMU_TakeSnapShot();
            // The snapshot is taken before any change so that a cancelled edit can be dropped.
            // Every path past the interaction check deletes this disabler at the end of the
            // method.
            mStep.GetScript().SMU_CreateSnapshotDisabler(false);

            bool bReturn = false;
            // Set when the last command should be undone.
            bool bRevert = false;
            // The ID is captured before the dispatch so that TabToParameterWithID can find this
            // parameter again after ValueChanged.
            int matchId = mParameter.GetID();

            switch (mParameter.GetParameterType())
            {
                case ParameterType.kOnOff:
                    bReturn = mParameter.Toggle();
                    // Toggle returning false means nothing changed, so the recorded command is
                    // deleted below.
                    bRevert = !bReturn;
                    break;
                case ParameterType.kDialog:
                case ParameterType.kScript:
                    bool bContinue = true;
                    if (mParameter.IsSelectScriptDialog())
                    {
                        // Control-click shows the selected script.
                        if (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control)
                        {
                            // Control-click on a select-script parameter shows the script and
                            // always marks the command for deletion. If ShowScript returns false,
                            // the dialog is skipped.
                            bContinue = mParameter.ShowScript();
                            bRevert = true;
                        }
                    }
                    if (bContinue)
                    {
                        // HasDialogUp is true only while LaunchDialog runs.
                        mStep.GetScript().GetFabric().HasDialogUp = true;
                        bReturn = mParameter.LaunchDialog(System.Windows.Window.GetWindow(mStep.GetScript().GetFabric()));
                        bRevert = !bReturn; // if dialog was cancelled, undo all snapshot versions (no changes happened)
                        mStep.GetScript().GetFabric().HasDialogUp = false;
                    }
                    break;
                case ParameterType.kCalc:
                    // The step's calc badge passes no hyperlink: it opens the calculation's dialog.
                    if (sender == null)
                        goto case ParameterType.kDialog;
                    // bReturn and bRevert stay false on this path, so neither ValueChanged nor the
                    // command deletion runs for the inline widget.
                    ShowCalcWidget();
                    break;
                case ParameterType.kPopup:
                    // The list popup opens one pixel up and to the left of the hyperlink's first
                    // character, in DPI-adjusted screen coordinates. If no FrameworkElement
                    // ancestor is found, its position is left unset.
                    if (mParameter.StartEditing())
                    {
                        ListWidget listWidget = new ListWidget(this);
                        listWidget.Owner = System.Windows.Window.GetWindow(GetFabric());
                        Hyperlink hyperLink = sender as Hyperlink;

                        var contentStart = hyperLink.ContentStart;
                        var rect = contentStart.GetCharacterRect(LogicalDirection.Forward);
                        var frameworkElement = FindAncestor(hyperLink);
                        if (frameworkElement != null)
                        {
                            System.Windows.Point screenHyperLinkPoint = frameworkElement.PointToScreen(rect.Location);
                            screenHyperLinkPoint = Helper.AdjustForDPI(screenHyperLinkPoint, System.Windows.Window.GetWindow(mStep.GetScript().GetFabric()));
                            listWidget.Left = screenHyperLinkPoint.X - 1;
                            listWidget.Top = screenHyperLinkPoint.Y - 1;
                        }
                        mStep.GetScript().GetFabric().ShowListWidget(listWidget);
                    }
                    break;
                // Activation does nothing for these types. Both flags stay false, and only the
                // disabler cleanup runs.
                case ParameterType.kVariable:
                    break;
                case ParameterType.kText:
                    break;
                case ParameterType.kComment:
                    break;
                case ParameterType.kLabel:
                    break;
                case ParameterType.kSeparator:
                    break;
                case ParameterType.kPlus:
                    break;
            }

            if (bReturn)
            {
                // After a real change the step is notified, focus returns to the same parameter,
                // and the command is marked modified.
                mStep.ValueChanged();
                mStep.GetScript().GetFabric().TabToParameterWithID(matchId);
                mStep.GetScript().SMU_SetWasCommandModified(true);
            }

            if (bRevert)
            {
                // Nothing changed, so undo the last command.
                mStep.GetScript().SMU_DeleteLastCommand();
            }

            // Completely remove any snap shots taken in this routine if any
            mStep.GetScript().SMU_DeleteSnapshotDisabler();
        }
        public TextBlock UIElement
        {
            get { return mUIElement; }
        }
        public string GetValue()
        {
            return mParameter.GetValue();
        }
        public bool IsRequired()
        {
            return mParameter.IsRequired();
        }
        public bool IsSpecified()
        {
            return mParameter.IsSpecified();
        }
        public ParameterType GetParameterType()
        {
            return mParameter.GetParameterType();
        }
        public bool SetValue(string newValue)
        {
            // Notifies the step only when the underlying parameter reports a change.
            bool valueChanged = mParameter.SetValue(newValue);
            if (valueChanged)
            {
                mStep.ValueChanged();
            }
            return valueChanged;
        }

        public bool SetValueWithoutDirty(string newValue)
        {
            // Follows the same notification path as SetValue; only the call on the underlying
            // parameter differs.
            bool valueChanged = mParameter.SetValueWithoutDirty(newValue);
            if (valueChanged)
            {
                mStep.ValueChanged();
            }
            return valueChanged;
        }

        public bool ValidateValue(string value)
        {
            return mParameter.ValidateValue(value);
        }
        public IScriptStepParameter[] GetParameters()
        {
            return mParameter.GetParameters();
        }
        public ScriptStep GetStep()
        {
            return mStep;
        }

        public Rect GetBoundingRectangle(UIElement relativeTo)
        {
            // An empty Rect is returned while the calc widget is shown or before layout has
            // measured the TextBlock. Otherwise the Rect has the TextBlock's origin, translated
            // into relativeTo coordinates, and its desired size; a null relativeTo keeps the
            // origin at (0,0).
            Size desiredSize = mUIElement.DesiredSize;
            if (mCalcWidgetShown || desiredSize.Width == 0 || desiredSize.Height == 0)
                return new Rect();
            Point point = new Point(0, 0);
            if (relativeTo != null)
                point = mUIElement.TranslatePoint(point, relativeTo);
            return new Rect(point, mUIElement.DesiredSize);
        }

        public Boolean IsHyperlink
        {
            get
            {
                return mIsHyperlink;
            }
        }
    }
}
