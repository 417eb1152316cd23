/*
 * Tests two add-in helpers. DataHelper is a keyed store that reads a missing key as null and
 * raises PropertyChanged with the key on a set and on a remove that succeeds. CommandHelper runs
 * its execute actions in order and takes its CanExecute state from another object's event, found
 * by name.
 */
using System;
using System.Collections.Generic;
using Extensibility;
using Xunit;

namespace RTReader.Tests
{
    public class ExtensibilityTests
    {
        [Fact]
        public void DataHelperReadsMissingKeyAsNullAndReportsSets()
        {
            var data = new DataHelper();
            var changed = new List<string>();
            data.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            Assert.Null(data["NavAddin.NavCommands"]);
            data["NavAddin.NavCommands"] = 5;
            Assert.True(data.Remove("NavAddin.NavCommands"));
            Assert.False(data.Remove("NavAddin.NavCommands"));
            // Two notifications come: one for the set and one for the first remove. The read and
            // the failed second remove raise none.
            Assert.Equal(new[] { "NavAddin.NavCommands", "NavAddin.NavCommands" }, changed);
        }

        public class Sender
        {
            public event EventHandler<NotifyCanExecuteArgs> CanExecuteChanged;
            public void Raise(bool b) => CanExecuteChanged?.Invoke(this, new NotifyCanExecuteArgs { CanExecute = b });
        }

        [Fact]
        public void CommandHelperRunsActionsAndFollowsCanExecuteEvents()
        {
            var cmd = new CommandHelper(false);
            var got = new List<object>();
            cmd.AddExecuteAction(p => got.Add(p));
            // An action added with a fixed parameter gets "fixed" in place of the value passed to
            // Execute.
            cmd.AddExecuteAction(p => got.Add(p), "fixed");
            cmd.Execute("given");
            Assert.Equal(new object[] { "given", "fixed" }, got);

            var sender = new Sender();
            int raised = 0;
            cmd.CanExecuteChanged += (s, e) => raised++;
            cmd.AddCanExecuteEvent(sender, "CanExecuteChanged");
            sender.Raise(true);
            sender.Raise(true);
            Assert.True(cmd.CanExecute(null));
            // The second true repeats the state, so CanExecuteChanged fires once, only on the
            // change from false.
            Assert.Equal(1, raised);
            cmd.RemoveCanExecuteEvent(sender, "CanExecuteChanged");
            sender.Raise(false);
            // Once the event is removed, the sender's false no longer reaches the command, which
            // stays true.
            Assert.True(cmd.CanExecute(null));
        }
    }
}
