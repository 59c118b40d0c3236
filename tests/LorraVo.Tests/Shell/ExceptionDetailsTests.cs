/*
 * Checks that ToDetailedString on a wrapped exception puts the innermost message first and names
 * the method that threw it, marked with LID_Text_CausedBy. It also checks that the outer stack
 * trace appears in the details only when false is not passed.
 */
using System;
using System.Runtime.CompilerServices;
using LorraVo.Services.Dialogs;
using Xunit;

namespace LorraVo.Tests.Shell
{
    /// <summary>
    /// The details an error box shows for an exception (the first commit's converter).
    /// </summary>
    public class ExceptionDetailsTests
    {
        [Fact]
        public void DetailsNameTheInnermostErrorAndCarryTheOuterStackTrace()
        {
            Exception outer = null;
            try
            {
                Wrap();
            }
            catch (Exception ex)
            {
                outer = ex;
            }

            var details = outer.ToDetailedString();
            // The details start with "inner" and a line break, even though the caught exception's
            // own message is "outer".
            Assert.StartsWith("inner" + Environment.NewLine, details);
            Assert.Contains("LID_Text_CausedBy" + nameof(ThrowInner), details);
            Assert.Contains(outer.StackTrace, details);
            Assert.DoesNotContain(outer.StackTrace, outer.ToDetailedString(false));
        }

        /// <summary>
        /// NoInlining keeps Wrap and ThrowInner as separate stack frames, so ThrowInner's name can
        /// appear in the details.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Wrap()
        {
            try
            {
                ThrowInner();
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("outer", ex);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ThrowInner()
        {
            throw new ArgumentException("inner");
        }
    }
}
