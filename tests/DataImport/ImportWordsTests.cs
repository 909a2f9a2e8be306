using System;
using System.Linq;
using WindowsUI.DataImport;
using Xunit;

namespace WindowsUI.Tests.DataImport
{
    /// <summary>
    /// The flag and state words cross the host boundary as ints, and the popovers and the mapping
    /// dialog test the flag words with &amp;.
    /// </summary>
    public class ImportWordsTests
    {
        [Fact]
        public void MappingStatesAreTheIntsThatTheModelPasses()
        {
            Assert.Equal(new[] { 0, 1, 2, 3 }, new[] { MappingOption.IMPORT, MappingOption.NO_IMPORT, MappingOption.MATCH, MappingOption.UNIMPORTABLE }.Select(s => (int)s));
        }

        [Fact]
        public void ImportActionsIndexTheActionStates()
        {
            // The actions popover reads states[0] for add, [1] for update in order and [2] for
            // update matching.
            Assert.Equal(new[] { 0, 1, 2 }, new[] { TImportAction.IOpAdd, TImportAction.IOpUpdate, TImportAction.IOpUpdateMatching }.Select(a => (int)a));
        }

        [Fact]
        public void ImportOptionBitsAreSingleBitsThatCombine()
        {
            int[] bits = Enum.GetValues(typeof(ImportFlagBits)).Cast<int>().ToArray();
            Assert.Equal(new[] { 1, 2, 4, 8, 16, 32 }, bits);
            Assert.Equal(6, (int)(ImportFlagBits.kDoAutoEntry | ImportFlagBits.kMatchFieldNames));
        }

        [Fact]
        public void TargetFieldBitsReadByThePopoversAreApartFromTheKindBits()
        {
            Assert.Equal(new[] { 0, 1, 2, 4, 8, 16, 32 }, Enum.GetValues(typeof(TargetFieldFlags)).Cast<int>().ToArray());

            // An auto-enter text field whose options are not set shows both boxes unchecked.
            uint kindOnly = (uint)(TargetFieldFlags.kIsAutoEnterField | TargetFieldFlags.kIsTextField);
            Assert.Equal(0u, kindOnly & (uint)TargetFieldFlags.kPerformAutoEnter);
            Assert.Equal(0u, kindOnly & (uint)TargetFieldFlags.kKeepOriginalData);

            uint chosen = kindOnly | (uint)TargetFieldFlags.kPerformAutoEnter;
            Assert.NotEqual(0u, chosen & (uint)TargetFieldFlags.kPerformAutoEnter);
            Assert.Equal(0u, chosen & (uint)TargetFieldFlags.kKeepOriginalData);
        }
    }
}
