/*
 * Starts two SingletonApplicationEnforcer instances on the same id and checks that only the second
 * is told to exit, and that its command-line arguments arrive in the first one's callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xunit;

namespace RenroLor.Tests
{
    public class SingletonTests
    {
        [Fact]
        public void ASecondCopyHandsItsArgumentsToTheFirst()
        {
            string id = "RenroLorTest" + Guid.NewGuid().ToString("N");
            IEnumerable<string> received = null;
            ManualResetEventSlim delivered = new ManualResetEventSlim();
            var first = new SingletonApplicationEnforcer(args => { received = args; delivered.Set(); }, id);
            // This callback throws, so the test would fail if the second instance ever received
            // arguments itself.
            var second = new SingletonApplicationEnforcer(args => throw new InvalidOperationException(), id);

            Assert.False(first.ShouldApplicationExit());
            Assert.True(second.ShouldApplicationExit());
            // Delivery happens asynchronously, so the test waits up to ten seconds for the
            // callback.
            Assert.True(delivered.Wait(10000));
            Assert.Equal(Environment.GetCommandLineArgs().Skip(1), received);
        }
    }
}
