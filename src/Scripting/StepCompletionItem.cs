/*
 * Turns one step completion search result into a colored TextBlock, built once in the constructor.
 * The result's text runs give consecutive lengths of the name, and each slice becomes a Run in
 * that run's color. In high contrast, pure black maps to the system window text brush and every
 * other color maps to the gray text brush. An empty run list yields the whole name as one run.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Documents;
using System.Windows.Controls;

namespace WindowsUI.Scripting
{
    public class StepCompletionItem
    {
        IScriptStep mStep;
        TextBlock mTextBlock;
        ISearchResult mStepCompletionResult;
        String mName;
        bool mHighContrast;

        public StepCompletionItem(ISearchResult result, bool isHighContrast)
        {
            this.mStep = result.GetReferencedObjectAsIScriptStep();
            mStepCompletionResult = result;
            mName = result.GetName();
            mHighContrast = isHighContrast;
           // Built once at construction, so later changes to the result or to the contrast mode
           // are not reflected.
           mTextBlock = GetRichText();
        }
        public TextBlock RichText
        {
            get
            {
                return mTextBlock;
            }
        }

        public IScriptStep Step
        {
            get
            {
                return this.mStep;
            }
        }
        public ISearchResult SearchResult
        {
            get
            {
                return mStepCompletionResult;
            }
        }

        private TextBlock GetRichText()
        {
            TextBlock textOut = new TextBlock();
            textOut.TextTrimming = TextTrimming.CharacterEllipsis;
            ITextRun[] runList = mStepCompletionResult.GetTextRunList(false);
            if (runList.Length > 0)
            {
                int counter = 0;
                foreach (ITextRun t in runList)
                {
                    int length = t.GetLength();
                    // Slices follow one another by the run lengths. Example: "Set Field" with
                    // lengths 3 and 6 gives "Set" and " Field". Lengths summing past the name
                    // throw ArgumentOutOfRangeException.
                    String text = mName.Substring(counter, length);
                    counter += length;
                    System.Windows.Documents.Run run = new Run(text);
                    SolidColorBrush brush = new SolidColorBrush(t.GetColor());
                    if(mHighContrast)
                    {
                        // Only an exact black match maps to window text; any other run color maps
                        // to gray.
                        if (t.GetColor() == System.Windows.Media.Colors.Black)
                        {
                            run.Foreground = System.Windows.SystemColors.WindowTextBrush;
                        }
                        else
                        {
                            run.Foreground = System.Windows.SystemColors.GrayTextBrush;
                        }
                    }
                    else
                    {
                        run.Foreground = brush;
                    }
                    textOut.Inlines.Add(run);
                }
            }
            else
            {
                textOut.Inlines.Add(new Run(this.mName));
            }
            // The run list is handed back in both branches, after the runs have been read.
            mStepCompletionResult.Dispose_TextRunList(runList);

            return textOut;
        }
    }
}
