using WindowsUI.DataImport;
using Xunit;

namespace WindowsUI.Tests.DataImport
{
    public class ImportWordsTests
    {
        [Fact]
        public void TheWordsThePopoversReadMatchTheModelsSlotsAndBits()
        {
            // The actions popover reads the model's action states by slot: [0] add, [1] update in
            // order, [2] update matching, and the action itself crosses as that slot's int.
            Assert.Equal((0, 1, 2), ((int)TImportAction.IOpAdd, (int)TImportAction.IOpUpdate, (int)TImportAction.IOpUpdateMatching));

            // The mapping dialog picks fields by the kind bits; the popovers check their boxes by
            // the option bits, so an auto-enter text field with no option set shows both unchecked.
            uint kindOnly = (uint)(TargetFieldFlags.kIsAutoEnterField | TargetFieldFlags.kIsTextField);
            Assert.Equal(0u, kindOnly & (uint)(TargetFieldFlags.kPerformAutoEnter | TargetFieldFlags.kKeepOriginalData));
            uint chosen = kindOnly | (uint)TargetFieldFlags.kPerformAutoEnter;
            Assert.Equal(0u, chosen & (uint)TargetFieldFlags.kKeepOriginalData);
        }
    }
}
