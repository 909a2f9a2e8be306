/*
 * Holds the display state for one script step line and builds its wrapped rich text. Setting
 * IsLoaded to a new value creates a fresh Consolas TextBlock, lets the assigned Step render into
 * it, and sets the plus or calc badge flags. AddRun and AddParam append text to that block and
 * keep a running width for the last line. When that width passes the usable width, they either
 * break the line after the last recorded separator or shrink a parameter's element to fit. The
 * image properties (PlusIcon, Icon, ToggleIcon) build a new Image from the flag fields on every
 * read. Setters raise PropertyChanged under the names of the properties that depend on them, so
 * bindings re-read those properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using WindowsUI.Common;


namespace WindowsUI.Scripting
{
    /// <summary>
    /// View-model for one line in the script step list. Step must be assigned before IsLoaded
    /// changes. Width, IndentString and the read-only and high-contrast flags should also be set
    /// first, because loading and the width logic read them.
    /// </summary>
    public class FabricItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Null until IsLoaded first changes, so ClearRuns, AddRun and AddParam throw a
        /// NullReferenceException before that.
        /// </summary>
        private TextBlock mTextBlock;
        private ScriptStep mStep;
        private bool mHasBreakpoint;
        private bool mIsCollapsableStep;
        private bool mIsInBlock;
        private bool mCollapsableStepInBlockNotPaired;
        private bool mIsStepDisabled;
        private bool mIsCollapsed;
        private bool mIsCollapsableDisabledStep;
        private bool mHasExecPointer;
        private bool mIsReadOnly;
        private bool mIsHighContrast;
        private bool mHasPlus;
        private bool mHasCalcBadge;
        /// <summary>
        /// Plain-text concatenation of every run and parameter text that has been added. Name
        /// builds its result from this.
        /// </summary>
        private String mText = "";
        /// <summary>
        /// Parameters in the order AddParam accepted them. A position in this list is the tab index
        /// used by ActivateParameter, GetRect and GetParameter.
        /// </summary>
        private System.Collections.Generic.List<Parameter> mParams = new List<Parameter>();
        /// <summary>
        /// Stays -1 until Index is assigned, in which case LineNumber shows "0".
        /// </summary>
        private short mIndex = -1;

        private Visibility mLineNumberVisibility;
        private Visibility mToggleIconVisibility;

        private bool mIsActiveExecPointer;
        /// <summary>
        /// Total width available to the line, read by AddRun and AddParam. Setting it raises no
        /// notification.
        /// </summary>
        private double mItemWidth;
        private double mToggleLineHeight;
        private String mTooltip;
        private Brush mProblemColor;

        private bool mPlusIconHover;
        private bool mStepHover;
        private bool mTabbedIntoPlus;

        // Tab word wrap and truncation support
        private double mLastLineWidth;
        /// <summary>
        /// Static fields shared by every instance. They are measured once, by the first item that
        /// loads, and stay zero until then, so wrapping before any load uses zero widths.
        /// </summary>
        private static double mSpaceWidth;
        private static double mIndentWidth;
        private static double mSemicolonWidth;
        private static double mRightSquareBraceWidth;
        private static double mFabricPaddingRight;
        private static bool mInitializedMeasurements;
        private String mIndentString = "";
        private bool mHasIcon;
        private bool mIsLoaded;
        private bool mToggleIconHover;
        /// <summary>
        /// This is a struct held in a field, so member assignments such as
        /// mMostRecentSeparator.HasWrapped = true change the stored value. The same assignment on a
        /// local copy would be lost.
        /// </summary>
        private Separator mMostRecentSeparator;

        public static double SpaceWidth
        {
            get => FabricItem.mSpaceWidth;
        }
        public static double RightSquareBraceWidth
        {
            get => FabricItem.mRightSquareBraceWidth;
        }
        public static double FabricPaddingRight
        {
            get => FabricItem.mFabricPaddingRight;
        }
        /// <summary>
        /// The setter also raises PlusMargin, because that margin is computed from this width.
        /// </summary>
        public double LastLineWidth
        {
            get => mLastLineWidth;
            set
            {
                mLastLineWidth = value;
                this.OnPropertyChanged("PlusMargin");
            }
        }
        public string Tooltip
        {
            get
            {
                return this.mTooltip;
            }
            set
            {
                this.mTooltip = value;
                this.OnPropertyChanged("Tooltip");
            }
        }
        /// <summary>
        /// An empty text yields a single space rather than an empty string. Otherwise the localized
        /// current-step and breakpoint prefixes are placed in front of the text, each only when its
        /// flag is set.
        /// </summary>
        public string Name
        {
            get
            {
                if (this.mText == "")
                    return " ";
                return (this.mHasExecPointer ? Strings.GetLocalizedFMString(FMStringIDs.kScriptingCurrentStepID) : "") + (this.mHasBreakpoint ? Strings.GetLocalizedFMString(FMStringIDs.kScriptingBreakpointID) : "") + mText;
            }
        }

        /// <summary>
        /// Write-only. Its value feeds PlusIconHover, so the plus badge highlights on keyboard
        /// focus as well as on mouse hover.
        /// </summary>
        public bool TabbedIntoPlus
        {
            set
            {
                this.mTabbedIntoPlus = value;
                this.OnPropertyChanged("PlusIcon");
            }
        }
        public bool StepHover
        {
            get => mStepHover;
            set
            {
                this.mStepHover = value;
                this.OnPropertyChanged("PlusIcon");
            }
        }

        public bool ToggleIconHover
        {
            get => mToggleIconHover;
            set
            {
                this.mToggleIconHover = value;
                this.OnPropertyChanged("ToggleIcon");
            }
        }

        public bool PlusIconHover
        {
            get
            {
                // True when either the keyboard flag or the mouse flag is set. PlusIcon reads this
                // value to choose the highlighted badge.
                return this.mTabbedIntoPlus || this.mPlusIconHover;
            }
            set
            {
                this.mPlusIconHover = value;
                this.OnPropertyChanged("PlusIcon");
            }
        }

        private bool selected = false;
        /// <summary>
        /// Raises PlusIcon because the badge image depends on the selection state.
        /// </summary>
        public bool Selected
        {
            get => selected;
            set
            {
                this.selected = value;
                this.OnPropertyChanged("PlusIcon");
            }
        }

        private bool popoverDisplayed = false;
        public bool PopoverDisplayed
        {
            get => popoverDisplayed;
            set
            {
                this.popoverDisplayed = value;
                this.OnPropertyChanged("PlusIcon");
            }
        }

        public FabricItem()
        {
            mTextBlock = null;
            mIsLoaded = false;
        }
        /// <summary>
        /// Removes only the inlines. mText, mParams, mLastLineWidth and the separator state keep
        /// their values.
        /// </summary>
        public void ClearRuns()
        {
            mTextBlock.Inlines.Clear();
        }

        public bool IsLoaded
        {
            get
            {
                return mIsLoaded;
            }
            set
            {
                // Any change of value, to true or to false, rebuilds the text block and re-renders
                // the step.
                if (value != mIsLoaded)
                {
                    mTextBlock = new TextBlock();
                    mTextBlock.FontSize = 13.0;
                    mTextBlock.LineHeight = 17.0;
                    mTextBlock.FontFamily = new System.Windows.Media.FontFamily("Consolas");
                    TextOptions.SetTextFormattingMode(mTextBlock, TextFormattingMode.Display);
                    // The font, size and formatting mode used here must match the ones AddRun and
                    // AddParam pass to Helper.Measure, so that the cached widths agree with the
                    // run widths.
                    if (!mInitializedMeasurements)
                    {
                        mSemicolonWidth = Helper.Measure(";", mTextBlock.FontFamily.ToString(), mTextBlock.FontSize, TextFormattingMode.Display);
                        mSpaceWidth = Helper.Measure(" ", mTextBlock.FontFamily.ToString(), mTextBlock.FontSize, TextFormattingMode.Display);
                        // The width of four spaces counts as one indent level in runIndentWidth.
                        mIndentWidth = Helper.Measure("    ", mTextBlock.FontFamily.ToString(), mTextBlock.FontSize, TextFormattingMode.Display);
                        mRightSquareBraceWidth = Helper.Measure("]", mTextBlock.FontFamily.ToString(), mTextBlock.FontSize, TextFormattingMode.Display);
                        mInitializedMeasurements = true;
                        mFabricPaddingRight = mSpaceWidth;
                    }
                    // Resets the separator so a wrap recorded during an earlier render does not
                    // carry over into the new text block.
                    mMostRecentSeparator = new Separator
                    {
                        Token = null,
                        LineWidth = 0.0,
                        HasWrapped = false,
                    };
                    // The step renders into this item with its own indent level. mStep must be
                    // non-null here.
                    mStep.Render(this, mStep.GetIndent(), mIsReadOnly, mIsHighContrast);
                    if (!mIsReadOnly)
                    {
                        // Only editable steps get a badge. Comment steps decide from their first
                        // visible parameter; every other step type decides from its optional or
                        // calculation parameters.
                        if (mStep.GetID() == verbType.vComment)
                        {
                            IScriptStepParameter[] visibleParameters = mStep.GetVisibleParameters();

                            // If a comment has zero non-whitespace characters,
                            // keep the plus signal on, since it's still usable.
                            // Must update calcfabric if this type doesn't apply. 
                            if (visibleParameters.Length != 0 && visibleParameters[0].GetValue().Length > 0) // only do first parameter
                            {
                                mHasPlus = true;
                            }
                        }
                        else
                        {
                            // A step with optional parameters gets the plus badge. Otherwise a
                            // step whose only parameter is a calculation gets the calc badge. Both
                            // flags are only ever set to true here, and PlusIcon prefers the plus
                            // when both are set.
                            if (mStep.GetOptionalParameters().Length != 0)
                            {
                                mHasPlus = true;
                            }
                            else if (mStep.GetParameterCount() == 1 && mStep.GetLastParameter().GetParameterType() == ParameterType.kCalc)
                            {
                                mHasCalcBadge = true;
                            }
                        }
                    }
                    // The notifications follow rendering so bindings pick up the new TextBlock and
                    // the width-derived margin and badge.
                    OnPropertyChanged("RichText");
                    OnPropertyChanged("PlusIcon");
                    OnPropertyChanged("PlusMargin");
                    OnPropertyChanged("PlusVisibility");
                    // mIsLoaded is updated last, so IsLoaded still returns the old value while
                    // Render runs.
                    mIsLoaded = value;
                }
            }
        }

        /// <summary>
        /// A missing step counts as hidden.
        /// </summary>
        public Visibility ItemVisibility
        {
            get
            {
                if (mStep != null && mStep.IsHidden == false)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }

        public TextBlock RichText
        {
            get
            {
                return mTextBlock;
            }
        }

        public double Width
        {
            get
            {
                return mItemWidth;
            }
            set
            {
                mItemWidth = value;
            }
        }
        public double ToggleLineHeight
        {
            get
            {
                return mToggleLineHeight;
            }
            set
            {
                mToggleLineHeight = value;
                OnPropertyChanged("ToggleIcon");
            }
        }

        /// <summary>
        /// Hit-tests the hyperlink parameters in list order and returns the first rectangle that
        /// contains p, or null if none does. The rectangle from GetBoundingRectangle is relative to
        /// the text block, so it is shifted right by the line-number and toggle columns to match p.
        /// Example: a rect at X 40 with column widths 28 and 13 is tested at X 81.
        /// </summary>
        public Rect? IsPointOverValue(Point p)
        {
            foreach (Parameter param in mParams)
            {
                if (param.IsHyperlink)
                {
                    Rect r = param.GetBoundingRectangle(mTextBlock);
                    double lineNumberWidth = param.GetFabric().rectLineNumFill.ActualWidth;
                    double toggleIconWidth = param.GetFabric().rectToggleFill.ActualWidth;
                    r.X = r.X + lineNumberWidth + toggleIconWidth;
                    if (r.Contains(p))
                    {
                        return r;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Applies the same offset rule as IsPointOverValue but returns the parameter. Both methods
        /// must shift by the same columns or they will disagree about hits.
        /// </summary>
        public Parameter GetParameterFromPoint(Point p)
        {
            foreach (Parameter param in mParams)
            {
                if (param.IsHyperlink)
                {
                    Rect r = param.GetBoundingRectangle(mTextBlock);
                    r.X = r.X + param.GetFabric().rectLineNumFill.ActualWidth + param.GetFabric().rectToggleFill.ActualWidth;
                    if (r.Contains(p))
                    {
                        return param;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Inserted after each line break added by wrapping, so the continuation lines start at
        /// this indent.
        /// </summary>
        public string IndentString // in absolute terms
        {
            set
            {
                mIndentString = value;
            }
            get
            {
                return mIndentString;
            }
        }
        public void AddRun(Inline inline, string text, bool separator = false, bool tooltip = false)
        {
            double measuredLine = Helper.Measure(text, mTextBlock.FontFamily.ToString(), mTextBlock.FontSize, TextFormattingMode.Display);
            // Indent levels times the four-space width, plus one space. This is where wrapped text
            // starts.
            double runIndentWidth = (mStep.GetIndent() * mIndentWidth) + mSpaceWidth;
            
            // Render text and update lastLineWidth
            mText += text;
            mLastLineWidth += measuredLine;

            double usableFabricWidth;

            // Determine if insert separator required
            usableFabricWidth = this.Width - this.PlusIcon.Width - mFabricPaddingRight;
            // A Width of zero or one narrower than the badge makes usableFabricWidth non-positive,
            // which turns wrapping off.
            if (usableFabricWidth > 0 && mLastLineWidth > usableFabricWidth)
            {
                // Wrap if most recent token exists and has not wrapped yet
                if (mMostRecentSeparator.Token != null && !mMostRecentSeparator.HasWrapped)
                {
                    // Both inserts go directly after the token, so the newline inserted second
                    // ends up before the indent, giving the order token, newline, indent.
                    mTextBlock.Inlines.InsertAfter(mMostRecentSeparator.Token, new Run(mIndentString));
                    mTextBlock.Inlines.InsertAfter(mMostRecentSeparator.Token, new Run(Environment.NewLine));
                    mLastLineWidth = (mLastLineWidth - mMostRecentSeparator.LineWidth) + runIndentWidth;
                    mMostRecentSeparator.HasWrapped = true;
                }
            }

            // Attempt to identify and save most recent separator character
            if (separator)
            {
                // The recorded width already includes this run, so only the text added after the
                // separator moves to the next line when a wrap happens.
                mMostRecentSeparator.Token = inline;
                mMostRecentSeparator.LineWidth = mLastLineWidth;
                mMostRecentSeparator.HasWrapped = false;
            }

            // Render run
            mTextBlock.Inlines.Add(inline);
        }
        /// <summary>
        /// Appends a parameter element and then fits the line. The four checks run in order and the
        /// first match returns. A first parameter that is not the last reserves room for a
        /// semicolon and space, then truncates. A sole parameter reserves a bracket and space, then
        /// truncates. A last parameter wraps with the bracket reserve. Any other parameter wraps
        /// with the semicolon reserve.
        /// </summary>
        public void AddParam(Parameter param, string text)
        {
            // Exit early if UI element is null
            if (param.UIElement == null) return;

            double measuredLine = Helper.Measure(text, mTextBlock.FontFamily.ToString(), mTextBlock.FontSize, TextFormattingMode.Display);
            double runIndentWidth = (mStep.GetIndent() * mIndentWidth) + mSpaceWidth;
            // The line width before this parameter, which TruncateParameter treats as the
            // parameter's start.
            double widthBefore = mLastLineWidth;

            // render text and update lastLineWidth
            mText += text;
            mLastLineWidth += measuredLine;

            // render parameter
            mTextBlock.Inlines.Add(param.UIElement);
            // The parameter is recorded before fitting, so a truncated or wrapped parameter still
            // gets a tab index.
            mParams.Add(param);

            double usableFabricWidth; // minus special characters (e.g. ; or [)
                                      // and minus plus icon width+margin

            // Attempt to truncate the first parameter
            usableFabricWidth = this.Width - this.PlusIcon.Width - (mSemicolonWidth + mSpaceWidth) - mFabricPaddingRight;
            if (usableFabricWidth > 0 && param.IsFirst && !param.IsLast && mLastLineWidth > usableFabricWidth)
            {
                TruncateParameter(param, usableFabricWidth, widthBefore);
                return;
            }

            // Attempt to truncate the single parameter in a function
            usableFabricWidth = this.Width - this.PlusIcon.Width - (mRightSquareBraceWidth + mSpaceWidth) - mFabricPaddingRight;
            if (usableFabricWidth > 0 && param.IsFirst && param.IsLast && mLastLineWidth > usableFabricWidth)
            {
                TruncateParameter(param, usableFabricWidth, widthBefore);
                return;
            }

            // Attempt to wrap the last parameter of a function, but truncate it if the only parameter
            usableFabricWidth = this.Width - this.PlusIcon.Width - (mRightSquareBraceWidth + mSpaceWidth) - mFabricPaddingRight;
            if (usableFabricWidth > 0 && param.IsLast && mLastLineWidth > usableFabricWidth)
            {
                WrapParameter(param, usableFabricWidth, widthBefore, runIndentWidth);
                return;
            }

            // Attempt to wrap all parameters
            usableFabricWidth = this.Width - this.PlusIcon.Width - (mSemicolonWidth + mSpaceWidth) - mFabricPaddingRight;
            if (usableFabricWidth > 0 && mLastLineWidth > usableFabricWidth)
            {
                WrapParameter(param, usableFabricWidth, widthBefore, runIndentWidth);
                return;
            }
        }
        /// <summary>
        /// Gives the element whatever width is left from its start to the usable edge. Example:
        /// usable 377 and start 300 give 77; a start of 380 gives 0. The line width is then
        /// recomputed from the width the element actually holds, and the tooltip is made visible so
        /// the full value can still be seen.
        /// </summary>
        private void TruncateParameter(Parameter param, double usableFabricWidth, double widthBefore)
        {
            double paramWidth = usableFabricWidth - widthBefore;
            // If the truncated width is negative, just zero it out and let the last parameter go off the window.
            if (paramWidth <= 0)
                paramWidth = 0;
            param.UIElement.Width = paramWidth;
            // Update line width after truncation - must account for rounding errors
            this.mLastLineWidth = widthBefore + param.UIElement.Width;
            param.ToolTipVisibility(Visibility.Visible);
        }

        /// <summary>
        /// With an unused separator available, breaks the line after it and recomputes the width.
        /// If the line is still too wide, truncates with indentWidth as the start, so the parameter
        /// is measured from the continuation indent. Without an unused separator, truncates in
        /// place from widthBefore.
        /// </summary>
        private void WrapParameter(Parameter param, double usableFabricWidth, double widthBefore, double indentWidth)
        {
            // Attempt to wrap parameter
            if (mMostRecentSeparator.Token != null && !mMostRecentSeparator.HasWrapped)
            {
                mTextBlock.Inlines.InsertAfter(mMostRecentSeparator.Token, new Run(mIndentString));
                mTextBlock.Inlines.InsertAfter(mMostRecentSeparator.Token, new Run(Environment.NewLine));
                mLastLineWidth = (mLastLineWidth - mMostRecentSeparator.LineWidth) + indentWidth;
                mMostRecentSeparator.HasWrapped = true;

                // Attempt to truncate parameter
                if (mLastLineWidth > usableFabricWidth)
                {
                    TruncateParameter(param, usableFabricWidth, indentWidth);
                }
            }

            // Attempt to truncate parameter
            else
            {
                TruncateParameter(param, usableFabricWidth, widthBefore);
            }
        }

        /// <summary>
        /// Places the badge after the end of the last text line, offset by a further 48 (28 + 20).
        /// </summary>
        public Thickness PlusMargin
        {
            get
            {
                return new Thickness(mLastLineWidth + 28 + 20, 0, 0, 0);
            }
        }
        /// <summary>
        /// Returns false when index is past the end or names a parameter that is not a hyperlink;
        /// otherwise activates the parameter's UI.
        /// </summary>
        public bool ActivateParameter(int index)
        {
            if (index < mParams.Count && mParams[index].IsHyperlink)
            {
                mParams[index].ActivateUI();
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns an empty Rect for an out-of-range or non-hyperlink index. Unlike the hit tests,
        /// the result is not shifted by the line-number and toggle columns.
        /// </summary>
        public Rect GetRect(int tabIndex)
        {

            if (tabIndex >= mParams.Count || mParams[tabIndex].IsHyperlink == false)
            {
                return new Rect();
            }
            return mParams[tabIndex].GetBoundingRectangle(mTextBlock);
        }
        /// <summary>
        /// No bounds check, so an index past the end throws ArgumentOutOfRangeException from the
        /// list.
        /// </summary>
        public Parameter GetParameter(int tabIndex)
        {
            return mParams[tabIndex];
        }
        public short Index
        {
            set
            {
                mIndex = value;
            }
            get
            {
                return mIndex;
            }
        }
        public string LineNumber
        {
            get
            {
                // Displays the zero-based index as a one-based line number.
                return (mIndex + 1).ToString();
            }
        }
        public int LineNumberFontSize
        {
            get
            {
                if (mIndex >= 9999)
                {
                    return 10;
                }
                return 11;
            }
        }
        public Visibility LineNumberVisibility
        {
            set
            {
                mLineNumberVisibility = value;
            }
            get
            {
                // The line number is hidden while a breakpoint or pointer icon is shown. mHasIcon
                // is updated only when Icon is read.
                if (mHasIcon)
                    return Visibility.Collapsed;
                return mLineNumberVisibility;
            }
        }
        public Visibility ToggleIconVisibility
        {
            get
            {
                return mToggleIconVisibility;
            }
            set
            {
                mToggleIconVisibility = value;
                OnPropertyChanged("ToggleIconVisibility");
            }
        }
        /// <summary>
        /// Write-only, and read only while loading, so changing it after load has no effect until
        /// the next reload.
        /// </summary>
        public bool IsReadonly
        {
            set
            {
                this.mIsReadOnly = value;
            }
        }

        public bool IsHighContrast
        {
            set
            {
                this.mIsHighContrast = value;
            }
        }

        /// <summary>
        /// Notifies only when a different Brush instance is assigned.
        /// </summary>
        public Brush ProblemColor
        {
            set
            {
                if (this.mProblemColor != value)
                {
                    this.mProblemColor = value;
                    OnPropertyChanged("ProblemColor");
                }
            }
            get
            {
                return mProblemColor;
            }
        }
        /// <summary>
        /// The last separator run that a wrap may break after, together with the last-line width at
        /// the time it was added and whether it has already been used.
        /// </summary>
        private struct Separator
        {
            private double lineWidth;
            private Inline token;
            private bool hasWrapped;

            public double LineWidth
            {
                get
                {
                    return lineWidth;
                }
                set
                {
                    lineWidth = value;
                }
            }
            public Inline Token
            {
                get
                {
                    return token;
                }
                set
                {
                    token = value;
                }
            }
            public bool HasWrapped
            {
                get
                {
                    return hasWrapped;
                }
                set
                {
                    hasWrapped = value;
                }
            }
        }
        /// <summary>
        /// Must be set before IsLoaded changes, because loading calls Render on it.
        /// </summary>
        public ScriptStep Step
        {
            set
            {
                mStep = value;
            }
            get
            {
                return mStep;
            }
        }

        /// <summary>
        /// Raises Icon and Name because both include the breakpoint state.
        /// </summary>
        public bool HasBreakpoint
        {
            get { return this.mHasBreakpoint; }
            set
            {
                this.mHasBreakpoint = value;
                OnPropertyChanged("Icon");
                OnPropertyChanged("Name");
            }

        }

        public bool IsCollapsableStep
        {
            set
            {
                this.mIsCollapsableStep = value;
                OnPropertyChanged("ToggleIcon");
            }
            get
            {
                return mIsCollapsableStep;
            }
        }
        public bool IsInBlock
        {
            set
            {
                this.mIsInBlock = value;
                OnPropertyChanged("ToggleIcon");
            }
            get
            {
                return mIsInBlock;
            }
        }
        /// <summary>
        /// Raises no notification; it affects only the hovered branches of ToggleIcon.
        /// </summary>
        public bool IsCollapsableStepInBlockNotPaired
        {
            get { return this.mCollapsableStepInBlockNotPaired; }
            set
            {
                this.mCollapsableStepInBlockNotPaired = value;
            }
        }

        /// <summary>
        /// Raises no notification, so ToggleIcon changes only when some other toggle property
        /// raises one.
        /// </summary>
        public bool IsStepDisabled
        {
            set
            {
                this.mIsStepDisabled = value;
            }
            get
            {
                return mIsStepDisabled;
            }
        }

        public bool IsCollapsed
        {
            set
            {
                this.mIsCollapsed = value;
                OnPropertyChanged("ToggleIcon");
            }
            get
            {
                return mIsCollapsed;
            }
        }

        public bool IsCollapsableDisabledStep
        {
            set
            {
                this.mIsCollapsableDisabledStep = value;
                OnPropertyChanged("ToggleIcon");
            }
            get
            {
                return mIsCollapsableDisabledStep;
            }
        }
        /// <summary>
        /// Turns the pointer on. isActive chooses between the filled and the clear pointer images.
        /// </summary>
        public void SetExecutionPointer(bool isActive)
        {
            mHasExecPointer = true;
            mIsActiveExecPointer = isActive;
            OnPropertyChanged("Icon");
            OnPropertyChanged("Name");
        }

        public bool HasPlus
        {
            get
            {
                return mHasPlus;
            }
        }

        public bool HasCalcBadge
        {
            get
            {
                return mHasCalcBadge;
            }
        }

        /// <summary>
        /// Obsolete steps never show a badge, even when a badge flag is set.
        /// </summary>
        public Visibility PlusVisibility
        {
            get
            {
                if (mStep != null && mStep.IsObsolete() == false && (mHasPlus || mHasCalcBadge))
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Builds a new 16 by 16 Image on every read, so AddRun and AddParam always see a width of
        /// 16. The plus badge wins over the calc badge. The highlighted image shows on hover,
        /// keyboard focus or an open popover. The plain image shows when the line is selected or
        /// hovered. Otherwise a transparent bitmap is used. With neither flag set, the source stays
        /// null but the width is still 16.
        /// </summary>
        public Image PlusIcon
        {
            get
            {
                Image theImage = new Image();
                theImage.Width = 16;
                theImage.Height = 16;
                if (this.mHasPlus) // add param
                {
                    if (this.PlusIconHover || PopoverDisplayed)
                    {
                        theImage.Source = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/optionsBadgeHighlightWin.png", UriKind.Relative));
                    }
                    else if (this.Selected || this.mStepHover)
                    {
                        theImage.Source = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/optionsBadgeWin.png", UriKind.Relative));
                    }
                    else
                    {
                        // The palette holds only Transparent, so the single pixel draws nothing
                        // while the image keeps its size.
                        BitmapSource transparentImage = BitmapSource.Create(1, 1, 16, 16, PixelFormats.Indexed1, new BitmapPalette(new List<System.Windows.Media.Color> { Colors.Transparent }), new byte[] { 0, 0, 0, 0 }, 1);
                        theImage.Source = transparentImage;
                    }
                }
                else if (this.mHasCalcBadge) // show function
                {
                    if (this.PlusIconHover || PopoverDisplayed)
                    {
                        theImage.Source = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/calcFuncBadgeHighlightWin.png", UriKind.Relative));
                    }
                    else if (this.Selected || this.mStepHover)
                    {
                        theImage.Source = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/calcFuncBadgeWin.png", UriKind.Relative));
                    }
                    else
                    {
                        BitmapSource transparentImage = BitmapSource.Create(1, 1, 16, 16, PixelFormats.Indexed1, new BitmapPalette(new List<System.Windows.Media.Color> { Colors.Transparent }), new byte[] { 0, 0, 0, 0 }, 1);
                        theImage.Source = transparentImage;
                    }
                }
                return theImage;
            }
        }

        /// <summary>
        /// Reading this also updates mHasIcon and raises LineNumberVisibility, so the line number
        /// hides whenever an icon is shown. With neither breakpoint nor pointer set, it returns
        /// null. With both set, it uses the combined image, filled or clear according to whether
        /// the pointer is active.
        /// </summary>
        public Image Icon
        {
            get
            {
                if (!mHasBreakpoint && !mHasExecPointer)
                {
                    mHasIcon = false;
                    OnPropertyChanged("LineNumberVisibility");
                    return null;
                }
                Image theImage = new Image();
                theImage.Width = 16;
                theImage.Height = 11;
                if (mHasBreakpoint && mHasExecPointer)
                {
                    if (mIsActiveExecPointer)
                    {
                        theImage.Source = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/PointerBreakpointWin.png", UriKind.Relative));
                    }
                    else
                    {
                        theImage.Source = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/ClearPointerBreakpointWin.png", UriKind.Relative));
                    }
                }
                else if (mHasBreakpoint && !mHasExecPointer)
                {
                    theImage.Source = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/BreakpointWin.png", UriKind.Relative));
                }
                else if (!mHasBreakpoint && mHasExecPointer)
                {
                    if (mIsActiveExecPointer)
                    {
                        theImage.Source = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/PointerWin.png", UriKind.Relative));
                    }
                    else
                    {
                        theImage.Source = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/ClearPointerWin.png", UriKind.Relative));
                    }
                }
                // Each branch reached here assigns a source, so mHasIcon becomes true.
                mHasIcon = (theImage.Source != null);
                OnPropertyChanged("LineNumberVisibility");
                return theImage;
            }
        }

        /// <summary>
        /// Builds a new 13 by 11 image on every read. When not hovered, collapsible steps show the
        /// collapse image if collapsed, otherwise a transparent one. Other steps get a transparent
        /// image stretched to the line height. The hovered branch adds the in-block line image and
        /// the unpaired-step case.
        /// </summary>
        public Image ToggleIcon
        {
            get
            {
                Image theImage = new Image();
                theImage.Width = 13;
                theImage.Height = 11;
                if (!mToggleIconHover)
                {
                    if (mIsCollapsableStep || (mIsStepDisabled && mIsCollapsableDisabledStep)) // for collapsed/expanded step
                    {
                        if (mIsCollapsed)
                        {
                            theImage.Source = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/toggleCollapse.png", UriKind.Relative));
                        }
                        else
                        {
                            theImage.Source = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/toggleExpandTransparent.png", UriKind.Relative));
                        }
                    }
                    else
                    {
                        if (this.mToggleLineHeight > 0)
                        {
                            // Stretches the 11-unit image to the line height minus 2. Example: a
                            // line height of 35 gives 33 / 11 = 3.
                            double yScale = (this.mToggleLineHeight - 2) / theImage.Height;
                            System.Windows.Media.ScaleTransform scaleTrans = new System.Windows.Media.ScaleTransform
                            {
                                ScaleX = 1.0,
                                ScaleY = yScale
                            };
                            theImage.RenderTransform = scaleTrans;
                        }
                        theImage.Source = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/toggleExpandTransparent.png", UriKind.Relative));
                    }
                }
                // for a hovered toggle icon
                else
                {
                    if (mIsCollapsableStep || (mIsStepDisabled && mIsCollapsableDisabledStep)) // for collapsed/expanded step
                    {
                        // Reaching this test requires mIsCollapsableStep, so this case is a
                        // collapsible step that is disabled without the disabled-collapse flag.
                        if (mIsStepDisabled && !mIsCollapsableDisabledStep) // Specific case, disabled steps have special collapse rules
                        {
                            if (mIsInBlock)
                            {
                                if (this.mToggleLineHeight > 0)
                                {
                                    double yScale = (this.mToggleLineHeight - 2) / theImage.Height;
                                    System.Windows.Media.ScaleTransform scaleTrans = new System.Windows.Media.ScaleTransform
                                    {
                                        ScaleX = 1.0,
                                        ScaleY = yScale
                                    };
                                    theImage.RenderTransform = scaleTrans;
                                }
                                theImage.Source = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/toggleLineHovered.png", UriKind.Relative));
                            }
                            else
                            {
                                theImage.Source = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/toggleExpandTransparent.png", UriKind.Relative));
                            }
                        }
                        else
                        {
                            if (mIsInBlock)
                            {
                                if (mIsCollapsed)
                                {
                                    theImage.Source = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/toggleCollapse.png", UriKind.Relative));
                                }
                                else if (!mCollapsableStepInBlockNotPaired) // collapsible or commented
                                {
                                    theImage.Source = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/toggleExpand.png", UriKind.Relative));
                                }
                                else
                                {
                                    if (this.mToggleLineHeight > 0)
                                    {
                                        double yScale = (this.mToggleLineHeight - 2) / theImage.Height;
                                        System.Windows.Media.ScaleTransform scaleTrans = new System.Windows.Media.ScaleTransform
                                        {
                                            ScaleX = 1.0,
                                            ScaleY = yScale
                                        };
                                        theImage.RenderTransform = scaleTrans;
                                    }
                                    theImage.Source = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/toggleLineHovered.png", UriKind.Relative));
                                }
                            }
                            else
                            {
                                if (this.mToggleLineHeight > 0)
                                {
                                    double yScale = (this.mToggleLineHeight - 2) / theImage.Height;
                                    System.Windows.Media.ScaleTransform scaleTrans = new System.Windows.Media.ScaleTransform
                                    {
                                        ScaleX = 1.0,
                                        ScaleY = yScale
                                    };
                                    theImage.RenderTransform = scaleTrans;
                                }
                                theImage.Source = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/toggleExpandTransparent.png", UriKind.Relative));
                            }
                        }
                    }
                    else
                    {
                        if (this.mToggleLineHeight > 0)
                        {
                            double yScale = (this.mToggleLineHeight - 2) / theImage.Height;
                            System.Windows.Media.ScaleTransform scaleTrans = new System.Windows.Media.ScaleTransform
                            {
                                ScaleX = 1.0,
                                ScaleY = yScale
                            };
                            theImage.RenderTransform = scaleTrans;
                        }
                        // Non-collapsible steps show the hovered line only inside a block.
                        if (mIsInBlock)
                        {
                            theImage.Source = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/toggleLineHovered.png", UriKind.Relative));
                        }
                        else
                        {
                            theImage.Source = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/toggleExpandTransparent.png", UriKind.Relative));
                        }
                    }
                }
                return theImage;
            }
        }

        /// <summary>
        /// Delegates to the step, so it throws if Step has not been set.
        /// </summary>
        public bool IsIfStep()
        {
            return this.mStep.IsIfStep();
        }
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name)
        {
            // Copies the handler to a local so a subscriber removed between the null check and the
            // call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

    }
}
