using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace WindowsUI.Scripting
{
    /// <summary>
    /// One row of a script in the step editor: wraps the host's IScriptStep at a row index and
    /// renders its name and parameters into the row's FabricItem.
    /// </summary>
    public class ScriptStep
    {
        private IScriptStep mStep;
        private Script mScript;
        private IScriptStepParameter[] mVisibleParameters;

        public ScriptStep(IScriptStep step, Script script, short index)
        {
            mStep = step;
            mScript = script;
            Index = index;
        }

        public short Index { get; set; }

        /// <summary>
        /// The row this step was last rendered into.
        /// </summary>
        public FabricItem StepFabricItem { get; set; }

        public bool IsHidden
        {
            get { return mStep.IsHidden(); }
        }

        public Script GetScript()
        {
            return mScript;
        }

        public verbType GetID()
        {
            return mStep.GetID();
        }

        public int GetIndent()
        {
            return mStep.GetIndent();
        }

        public Color GetColor()
        {
            return mStep.GetColor(false);
        }

        public bool IsEnabled()
        {
            return mStep.IsEnabled();
        }

        public bool IsObsolete()
        {
            return mStep.IsObsolete();
        }

        public bool IsIfStep()
        {
            return mStep.GetID() == verbType.vIf;
        }

        /// <summary>
        /// The host's visible parameters, asked for once until InvalidateParameters.
        /// </summary>
        public IScriptStepParameter[] GetVisibleParameters()
        {
            if (mVisibleParameters == null)
                mVisibleParameters = mStep.GetVisibleParameters();
            return mVisibleParameters;
        }

        public IScriptStepParameter[] GetOptionalParameters()
        {
            return mStep.GetOptionalParameters();
        }

        public int GetParameterCount()
        {
            return GetVisibleParameters().Length;
        }

        /// <summary>
        /// The last visible parameter, or null for a step without parameters.
        /// </summary>
        public IScriptStepParameter GetLastParameter()
        {
            IScriptStepParameter[] parameters = GetVisibleParameters();
            return parameters.Length == 0 ? null : parameters[parameters.Length - 1];
        }

        public void InvalidateParameters()
        {
            mStep.InvalidateParameters();
            mVisibleParameters = null;
        }

        /// <summary>
        /// Writes the step into the row: its block and collapse state, the indented name and then
        /// the visible parameters between brackets, separated by semicolons.
        /// </summary>
        public void Render(FabricItem item, int indent, bool isReadOnly, bool isHighContrast)
        {
            StepFabricItem = item;
            // Continuation lines start at the step's indent plus one space.
            item.IndentString = new string(' ', indent * 4 + 1);
            item.IsCollapsableStep = mStep.IsCollapsableStep();
            item.IsInBlock = mStep.IsInBlock();
            item.IsCollapsed = mStep.IsCollapsed();
            item.IsCollapsableDisabledStep = mStep.IsCollapsableDisabledStep();
            item.IsStepDisabled = !mStep.IsEnabled();
            item.Tooltip = mStep.GetDescription();

            Brush stepBrush = isHighContrast ? SystemColors.WindowTextBrush : new SolidColorBrush(GetColor());
            if (indent > 0)
            {
                string lead = new string(' ', indent * 4);
                item.AddRun(new Run(lead), lead);
            }
            string name = mStep.GetName();
            item.AddRun(new Run(name) { Foreground = stepBrush }, name, true);

            IScriptStepParameter[] parameters = GetVisibleParameters();
            if (parameters.Length == 0)
                return;

            item.AddRun(new Run(" [ ") { Foreground = stepBrush }, " [ ", true);
            for (int i = 0; i < parameters.Length; ++i)
            {
                Parameter parameter = new Parameter(parameters[i], this);
                parameter.IsFirst = i == 0;
                parameter.IsLast = i == parameters.Length - 1;
                parameter.RenderTo(item, !mStep.IsEnabled(), isReadOnly, isHighContrast);
            }
            item.AddRun(new Run(" ]") { Foreground = stepBrush }, " ]");
        }

        /// <summary>
        /// A parameter of this step has a new value: the script redraws its steps.
        /// </summary>
        public void ValueChanged()
        {
            mVisibleParameters = null;
            mScript.StepChanged(this);
        }

        public void Select()
        {
            mScript.SelectStep(this);
        }
    }
}
