/*
 * Lists a script step's optional parameters in a window outlined with a notch at the top centre.
 * The constructor reads the parameters once and sets a minimum height from them. After the content
 * renders, the same array fills the list, and OnRender draws the outline.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace WindowsUI.Scripting
{
    /// <summary>
    /// Interaction logic for PopoverWidget.xaml
    /// </summary>
    public partial class PopoverWidget : Window
    {
        private ScriptStep mStep;
        /// <summary>
        /// Kept from the constructor so the list shows exactly the parameters the height was
        /// computed for.
        /// </summary>
        private IScriptStepParameter[] mParameters;

        public PopoverWidget(ScriptStep step)
        {
            mStep = step;
            
            InitializeComponent();
            
            //
            // Size the popup window to fit content.
            int height = 0;
   
            mParameters = step.GetOptionalParameters();
            foreach (IScriptStepParameter p in mParameters)
            {
                // Separators count 5 units and other parameters 16; two labels and one separator
                // give 37, plus 20 for a MinHeight of 57.
                if (p.GetParameterType() == ParameterType.kSeparator)
                    height += 5;
                else
                    height += 16;
            }
            height += 20;       // Account for the popover notch & padding.
            this.MinHeight = height;
        }


        private void Window_ContentRendered(object sender, System.EventArgs e)
        {
            //
            // Now that the window is sized correctly, add the optional data.
            foreach (IScriptStepParameter p in mParameters)
            {
                //
                // Handle separator parameters.
                if (p.GetParameterType() == ParameterType.kSeparator)
                {
                    // Separators become Separator controls; other parameters are added as their
                    // label strings, in the order the step returned them.
                    list.Items.Add(new Separator());
                    continue;
                }

                string text = p.GetLabel();
                list.Items.Add(text);
            }

            //
            // Set the focus to the first item in the list.
            list.Focus();
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            GuidelineSet guidelines = new GuidelineSet();
            guidelines.GuidelinesX.Add(500.5);
            guidelines.GuidelinesY.Add(500.5);
            dc.PushGuidelineSet(guidelines);

            // Serves as the notch's half-width and as the y of the top edge, so the notch is 30
            // wide and 15 tall.
            double notchWidth = 15;

            double borderThickness = 1;

            Pen borderPen = new Pen();
            borderPen.Brush = Brushes.Black;
            borderPen.Thickness = borderThickness;

            PathGeometry geometry = new PathGeometry();
            PathFigure figure = new PathFigure();

            // Subtracting the border thickness keeps the right and bottom strokes inside the
            // window.
            double width = this.Width - borderThickness;
            double height = this.ActualHeight - borderThickness;

            PolyLineSegment polySegment = new PolyLineSegment();
            // Starting at the top-left corner, points run along the top edge to the notch tip at
            // the centre, back down, then round the right, bottom and left sides.
            polySegment.Points.Add(new Point(width / 2 - notchWidth, notchWidth));
            polySegment.Points.Add(new Point(width / 2, borderThickness + 1));
            polySegment.Points.Add(new Point(width / 2 + notchWidth, notchWidth));
            polySegment.Points.Add(new Point(width, notchWidth));
            polySegment.Points.Add(new Point(width, height));
            polySegment.Points.Add(new Point(borderThickness, height));
            polySegment.Points.Add(new Point(borderThickness, notchWidth));

            figure.StartPoint = new Point(borderThickness, notchWidth);
            figure.Segments.Add(polySegment);
            geometry.Figures.Add(figure);

            // The fill and black stroke are drawn after the base rendering.
            dc.DrawGeometry(Brushes.WhiteSmoke, borderPen, geometry);
        }
    }
}
