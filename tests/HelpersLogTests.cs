/*
 * Tests a transaction logger and a static logger factory built on log4net. The constructor gives
 * each test its own log4net repository feeding a MemoryAppender, and a logger named "Save" with ID
 * 7 and one parameter qty=3, which is why those values appear in every expected message.
 * ConfigureFrom writes a config file and clears the factory's private static "configured" flag
 * through reflection. It then calls GetLogger and reports which appenders the default repository
 * holds, showing which file was read. The tests read results back by popping events from the
 * memory appender, so each read also empties it.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Helpers.Common;
using Helpers.Log;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using Xunit;

namespace Tests
{
    public class HelpersLogTests
    {
        /// <summary>
        /// PopAllEvents on this appender returns the captured events and clears them, so each check
        /// sees only what was logged since the last pop.
        /// </summary>
        private readonly MemoryAppender memory = new MemoryAppender();
        private readonly TransactionLogger transaction;

        public HelpersLogTests()
        {
            // xUnit builds a new instance per test, and a fresh random repository name keeps each
            // test's events apart from the others'.
            var repository = LogManager.CreateRepository(Guid.NewGuid().ToString());
            BasicConfigurator.Configure(repository, memory);
            transaction = new TransactionLogger(LogManager.GetLogger(repository.Name, "test"), "Save") { ID = 7 };
            transaction.ParametersCollection.Add("qty", 3);
        }

        /// <summary>
        /// Returns rendered messages of one level in logging order; events of other levels are
        /// popped too and are lost.
        /// </summary>
        private string[] Lines(Level level)
        {
            return memory.PopAllEvents().Where(e => e.Level == level).Select(e => e.RenderedMessage).ToArray();
        }

        private static string[] ConfigureFrom(string fileName, string appenderName, Action beforeGetLogger)
        {
            string path = Path.Combine(AppContext.BaseDirectory, fileName);
            File.WriteAllText(path, "<configuration><log4net><appender name=\"" + appenderName + "\" type=\"log4net.Appender.MemoryAppender\" />"
                + "<root><level value=\"DEBUG\" /><appender-ref ref=\"" + appenderName + "\" /></root></log4net></configuration>");
            // Clearing the flag lets the next GetLogger call configure again, so several config
            // files can be tried in one process.
            typeof(Logger).GetField("configured", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            beforeGetLogger();
            Logger.GetLogger("Orders");
            return LogManager.GetRepository().GetAppenders().Select(a => a.Name).ToArray();
        }

        [Fact]
        public void GetLoggerConfiguresFromTheProgramsConfigOnceUnlessConfirmed()
        {
            string webConfig = Path.Combine(AppContext.BaseDirectory, "web.config");
            try
            {
                // With only the program's own .config file present, its appender is loaded.
                Assert.Contains("FromExe", ConfigureFrom(AppDomain.CurrentDomain.FriendlyName + ".config", "FromExe", () => { }));
                // After ConfirmConfiguration runs, GetLogger leaves the web.config appender
                // unloaded.
                Assert.DoesNotContain("Confirmed", ConfigureFrom("web.config", "Confirmed", Logger.ConfirmConfiguration));
                // Without confirmation, web.config is read even though the program's .config file
                // still exists.
                Assert.Contains("FromWeb", ConfigureFrom("web.config", "FromWeb", () => { }));
                // The returned wrapper's log4net logger carries the requested name.
                Assert.Equal("Orders", Logger.GetLogger("Orders").Logger.Name);
            }
            finally
            {
                // Deleting web.config keeps it from changing which file later GetLogger calls
                // read.
                File.Delete(webConfig);
            }
        }

        [Fact]
        public void LogShowsParametersOnlyWhenAskedAndTheUserOnlyWhenSet()
        {
            transaction.Log("done");
            transaction.UserName = "bob";
            transaction.Log("done", true);
            // Without the flag, the parameters are left out. The user only shows once UserName is
            // set, giving "(qty=3) Request by:[bob]".
            Assert.Equal(new[] { "Save 7 done", "Save 7 done (qty=3) Request by:[bob]" }, Lines(Level.Debug));
        }

        [Fact]
        public void LogExceptionWritesADebugLineThenTheErrorWithTheException()
        {
            var exception = new InvalidOperationException("boom");
            // One call yields two events: a Debug line with the message in brackets, then an Error
            // event carrying the exception object.
            transaction.Log(exception);
            LoggingEvent[] events = memory.PopAllEvents();
            Assert.Equal("Save 7 Error [boom]", events[0].RenderedMessage);
            Assert.Equal(Level.Error, events[1].Level);
            Assert.Equal("Save 7 Error", events[1].RenderedMessage);
            Assert.Same(exception, events[1].ExceptionObject);
        }

        [Fact]
        public void NestedBeginEndCloseInReverseOrder()
        {
            transaction.LogBegin("outer");
            transaction.LogBegin("inner");
            transaction.LogEnd();
            transaction.LogEnd();
            // Each LogEnd closes the latest open LogBegin. Begin lines include parameters and end
            // with a space, while End lines put the label before the ID.
            Assert.Equal(new[] { "Begin Save 7 outer (qty=3) ", "Begin Save 7 inner (qty=3) ", "End Save inner 7 ", "End Save outer 7 " }, Lines(Level.Debug));
            // With nothing left open, LogEnd throws.
            Assert.Throws<InvalidOperationException>(() => transaction.LogEnd());
        }

        [Fact]
        public void LogEndWithExceptionWritesTheEndLineThenTheError()
        {
            var exception = new InvalidOperationException("boom");
            transaction.LogBegin("op");
            transaction.LogEnd(exception);
            LoggingEvent[] events = memory.PopAllEvents();
            // events[0] is the Begin line, events[1] the End line with the exception's message
            // before the label.
            Assert.Equal("End Save 7   [Exception: boom] op", events[1].RenderedMessage);
            Assert.Equal(Level.Error, events[2].Level);
            // The error event's message object is the exception itself, not text.
            Assert.Same(exception, events[2].MessageObject);
        }

        [Fact]
        public void LogEndWithResponseShowsSuccessOrItsMessageAndInnerException()
        {
            var failed = new Response<int> { Success = false, Message = "Not found" };
            // The third response leaves Success at its default of false, so its message and inner
            // exception are shown; a successful response adds nothing before the label.
            foreach (Response<int> response in new[] { new Response<int> { Success = true, Result = 1 }, failed, new Response<int> { Message = "Not found", Exception = new Exception("boom") } })
            {
                transaction.LogBegin("op");
                transaction.LogEnd(response);
            }
            // Begin lines are interleaved with End lines, so only End lines are compared.
            Assert.Equal(new[] { "End Save 7   op", "End Save 7   [Response: 'Not found']. op", "End Save 7   [Response: 'Not found', Exception: 'boom']. op" },
                Lines(Level.Debug).Where(line => line.StartsWith("End")));
        }
    }
}
