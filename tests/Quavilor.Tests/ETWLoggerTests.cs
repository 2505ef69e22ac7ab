/*
 * Checks what ETWLogger writes to standard error by swapping Console.Error for a StringWriter
 * around each logging call. One test expects the module tag and the calling member's name; the
 * other expects the stack and every inner exception.
 */
using System;
using System.IO;
using Quavilor.Diagnosis;
using Xunit;

namespace Quavilor.Tests
{
    public class ETWLoggerTests
    {
        private static string CaptureStandardError(Action log)
        {
            // Kept so the finally block restores it even if the logging call throws, and later
            // tests write to the real stream again.
            TextWriter standardError = Console.Error;
            var captured = new StringWriter();
            Console.SetError(captured);
            try
            {
                log();
            }
            finally
            {
                Console.SetError(standardError);
            }
            return captured.ToString();
        }

        [Fact]
        public void LogMessageNamesModuleAndMember()
        {
            // No member name is passed, so the bracketed name the assertion expects is this test
            // method's own.
            string output = CaptureStandardError(() => ETWLogger.Instance.LogMessage("pattern sent"));

            Assert.Contains("[PatternLockLogon][LogMessageNamesModuleAndMember] pattern sent", output);
        }

        [Fact]
        public void WriteExceptionWritesTheStackAndEachInnerException()
        {
            Exception thrown;
            // Thrown and caught rather than only constructed, so StackTrace is filled in; an
            // exception that was never thrown has a null StackTrace.
            try
            {
                throw new InvalidOperationException("outer failure", new ArgumentException("inner failure"));
            }
            catch (Exception ex)
            {
                thrown = ex;
            }

            string output = CaptureStandardError(() => ETWLogger.Instance.WriteException(thrown, "Caller"));

            Assert.Contains("[PatternLockLogon][Caller] Exception is catched!!!!", output);
            Assert.Contains(thrown.StackTrace, output);
            Assert.Contains("System.InvalidOperationException: outer failure", output);
            // The outer exception's text holds the inner one, and the inner one follows on its own.
            Assert.Equal(2, output.Split(new[] { "System.ArgumentException: inner failure" }, StringSplitOptions.None).Length - 1);
        }
    }
}
