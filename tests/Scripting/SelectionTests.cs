/*
 * Checks that Selection keeps step numbers unique and returns them in ascending order: adding 5,
 * 2, 5 and 3 gives 2, 3, 5 and a count of 3.
 */
using WindowsUI.Scripting;
using Xunit;

namespace WindowsUI.Tests.Scripting
{
    public class SelectionTests
    {
        [Fact]
        public void StepsComeBackTopToBottomWithoutRepeats()
        {
            var selection = new Selection();
            selection.Add(5);
            selection.Add(2);
            selection.Add(5);
            selection.Add(3);

            Assert.Equal(new short[] { 2, 3, 5 }, selection.GetItems());
            Assert.Equal(3, selection.GetCount());
        }
    }
}
