using System;
using System.IO;
using System.Threading;
using FrontHost;
using Xunit;

namespace LormeDor.Front.Plugin.RENROREX.Tests
{
    // The hosted tests share PluginContext, the plugin's data folder and port 8081: one at a time.
    [CollectionDefinition("Front", DisableParallelization = true)]
    public class FrontCollection
    {
    }

    [Collection("Front")]
    public class FrontHostTests
    {
        // The plugin reads its data folder once per process: one for all tests.
        internal static readonly string DataFolder = Path.Combine(AppContext.BaseDirectory, "data");

        /// <summary>Runs FrontHost's entry behind the licence check with a scripted input, as Main does after the check.</summary>
        internal static (IikoFront front, StringWriter output) RunFront(string script)
        {
            var output = new StringWriter();
            var front = new IikoFront(DataFolder, new StringReader(script), output);
            // Run returns only after "quit" or the end of the script, and it disposes the plugin
            // before returning.
            front.Run(Program.FindPlugin(Path.Combine(AppContext.BaseDirectory, "LormeDor.Front.Plugin.RENROREX.dll")));
            return (front, output);
        }

        /// <summary>Waits for the plugin's asynchronous message in the output.</summary>
        internal static string WaitFor(StringWriter output, string text)
        {
            // This locks the same writer that IikoFront.Print locks, since the plugin's message
            // arrives asynchronously.
            string Text() { lock (output) return output.ToString(); }
            Assert.True(SpinWait.SpinUntil(() => Text().Contains(text), TimeSpan.FromSeconds(60)), "no '" + text + "' in:\n" + Text());
            return Text();
        }

        [Fact]
        public void Plugin_LoadsIntoFront_ReceivesSessionClosing_AndUnloads()
        {
            var (front, output) = RunFront("close\nquit\n");

            // With no iiko server running, the report job ends in the plugin's error message.
            var text = WaitFor(output, "Error message from PluginRENROREX: Отчеты не были отправлены, подробности в логе плагина!");
            Assert.StartsWith("Commands: a button's number presses it, close - close the cafe session, quit. Plugins menu: 1. PluginRENROREX", text);
            // Both stay empty only if the plugin's Dispose removed its button and unsubscribed
            // from session closing.
            Assert.Empty(front.PluginsMenu);
            Assert.False(front.CafeSessionClosing.HasObservers);
        }
    }
}
