/*
 * Exercises SystemRegistry's string, DWord and QWord accessors against the real registry. Values
 * are written, read back, and deleted one at a time and by whole subkey. Missing keys or values
 * read as an empty string or zero, and text that is not a number makes the DWord read throw
 * FormatException.
 */
using System;
using Quavilor.System;
using Xunit;

namespace Quavilor.Tests
{
    public class SystemRegistryTests
    {
        /// <summary>
        /// Shared by the first two tests, and nothing ever writes the Missing child below it, so
        /// reads there always meet an absent key.
        /// </summary>
        private const string TestSubKey = @"SOFTWARE\Quavilor\Tests\SystemRegistry";

        [Fact]
        public void LocalMachineValuesAreWrittenReadAndDeleted()
        {
            SystemRegistry.SetLocalMachineString(TestSubKey, "Text", "pattern");
            SystemRegistry.SetLocalMachineDWord(TestSubKey, "Number", 42);
            // 5000000000 exceeds the 32-bit maximum of 4294967295, so reading it back as
            // 5000000000L shows that all 64 bits survive.
            SystemRegistry.SetLocalMachineQWord(TestSubKey, "Large", 5000000000UL);

            Assert.Equal("pattern", SystemRegistry.GetLocalMachineString(TestSubKey, "Text"));
            Assert.Equal(42, SystemRegistry.GetLocalMachineDWord(TestSubKey, "Number"));
            Assert.Equal(5000000000L, SystemRegistry.GetLocalMachineQWord(TestSubKey, "Large"));

            SystemRegistry.DeleteLocalMachineValue(TestSubKey, "Number");
            // Deleting one value leaves the key and its other values in place, so Number reads as
            // 0 while Text still reads "pattern".
            Assert.Equal(0, SystemRegistry.GetLocalMachineDWord(TestSubKey, "Number"));
            Assert.Equal("pattern", SystemRegistry.GetLocalMachineString(TestSubKey, "Text"));

            SystemRegistry.DeleteLocalMachineSubkey(TestSubKey);
            // Once the whole subkey is removed, a string read gives an empty string instead of
            // throwing.
            Assert.Equal(string.Empty, SystemRegistry.GetLocalMachineString(TestSubKey, "Text"));
        }

        [Fact]
        public void MissingValuesReadAsEmptyOrZero()
        {
            Assert.Equal(string.Empty, SystemRegistry.GetLocalMachineString(TestSubKey + @"\Missing", "Text"));
            Assert.Equal(0, SystemRegistry.GetLocalMachineDWord(TestSubKey + @"\Missing", "Number"));
            Assert.Equal(0L, SystemRegistry.GetLocalMachineQWord(TestSubKey + @"\Missing", "Large"));
        }

        [Fact]
        public void NonNumericValueMakesGetLocalMachineDWordThrow()
        {
            SystemRegistry.SetLocalMachineString(@"SOFTWARE\Quavilor\Tests\NonNumeric", "Number", "not a number");

            Assert.Throws<FormatException>(() => SystemRegistry.GetLocalMachineDWord(@"SOFTWARE\Quavilor\Tests\NonNumeric", "Number"));
        }

        [Fact]
        public void UsersAndClassesRootStringsAreWrittenAndRead()
        {
            SystemRegistry.SetUserString(@"S-1-5-21-1000\Volatile Environment", "USERNAME", "tester");
            SystemRegistry.SetClassString(@"Quavilor.Tests\Shell", "Command", "open");

            Assert.Equal("tester", SystemRegistry.GetUserString(@"S-1-5-21-1000\Volatile Environment", "USERNAME"));
            Assert.Equal("open", SystemRegistry.GetClassString(@"Quavilor.Tests\Shell", "Command"));
        }
    }
}
