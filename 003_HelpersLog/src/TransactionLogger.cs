/*
 * Writes begin, end, plain and error lines for one traced operation through a log4net ILog, each
 * line built from the instance's method name, numeric ID, optional parameters and user name. Many
 * short overloads fill in defaults and forward to one full Log, LogBegin or LogEnd for each
 * argument shape, and that full method does the work. Each LogBegin pushes its message text on a
 * stack and each LogEnd pops it. Begin and end calls must therefore pair up in last-in, first-out
 * order, and an end line repeats the text of its begin line. Every full method swaps in the logger
 * it was given for that one call and restores the instance's own logger afterwards.
 */
#region

using System;
using System.Collections.Generic;
using System.Threading;
using log4net;
using Helpers.Common;

#endregion

namespace Helpers.Log
{
    /// <summary>
    /// An instance holds the state of one operation: method name, ID, parameters, user and the
    /// stack of open begin texts. The ID is fixed per instance, so every line written through the
    /// same instance carries the same number.
    /// </summary>
    public class TransactionLogger
    {
        #region Constants

        /// <summary>
        /// Plain Log and LogEnd overloads leave parameters out by default, while LogBegin overloads
        /// (next constant) put them in, so by default the parameters appear only on begin lines.
        /// </summary>
        private const bool DEFAULT_LOG_PARAMETERS = false;
        private const bool DEFAULT_LOG_PARAMETERS_BEGIN = true;
        private const string DEFAULT_LOG_BEGIN_MESSAGE = "Begin";
        private const string DEFAULT_LOG_END_MESSAGE = "End";
        /// <summary>
        /// Both constants are empty. Each message starts from one of them, and they are the default
        /// start and end text. A default therefore adds no text and, through GetSpaceIfNotEmpty, no
        /// separating space.
        /// </summary>
        private const string MESSAGE_TRANS_END = "";
        private const string MESSAGE_TRANS_START = "";
        /// <summary>
        /// Placeholder that each *_CONTAINER template below has replaced by real text; for example
        /// MESSAGE_USER_CONTAINER with user u1 becomes Request by:[u1].
        /// </summary>
        private const string MESSAGE_DATA_REPLACE = "**DATA**";
        private const string MESSAGE_ERROR = "Error";
        private const string MESSAGE_EXCEPTION_CONTAINER = "[**DATA**]";
        private const string MESSAGE_PARAMS_CONTAINER = "(**DATA**)";
        private const string MESSAGE_USER_CONTAINER = "Request by:[**DATA**]";

        #endregion Constants

        #region Fields

        #region Static

        /// <summary>
        /// Shared by all instances and starting at -1, so the first instance created gets ID 0, the
        /// next 1, and so on. After int.MaxValue the atomic increment wraps to int.MinValue.
        /// </summary>
        private static int count = -1;

        #endregion Static

        /// <summary>
        /// Public and replaced for the length of any call that passes its own ILog. It must be
        /// non-null before any overload without an ILog argument runs, because the full methods
        /// call Debug on it.
        /// </summary>
        public ILog Logger;
        /// <summary>
        /// Holds the logMessage of every LogBegin not yet closed; each LogEnd pops the newest
        /// entry. Calling LogEnd with no open LogBegin makes Stack.Pop throw
        /// InvalidOperationException.
        /// </summary>
        private readonly Stack<string> BeginEndMessagesStack = new Stack<string>();

        /// <summary>
        /// Public, so callers can change the word that opens begin lines and, on the next field,
        /// end lines for this instance.
        /// </summary>
        public string LogBeginMessage = DEFAULT_LOG_BEGIN_MESSAGE;
        public string LogEndMessage = DEFAULT_LOG_END_MESSAGE;
        /// <summary>
        /// When false, the ID is left out of every line, plain, error, begin and end alike.
        /// </summary>
        public Boolean LogID = true;
        /// <summary>
        /// Set from a shared static counter when the instance is created. The increment is atomic,
        /// so instances made at the same moment on different threads get different IDs.
        /// </summary>
        public int ID = Interlocked.Increment(ref count);
        public string MethodName = MESSAGE_TRANS_START;
        /// <summary>
        /// Rendered by EnumarableToString.ToLog inside parentheses, and only when a call asks for
        /// parameters and the dictionary has at least one entry.
        /// </summary>
        public Dictionary<string, object> ParametersCollection = new Dictionary<string, object>();
        /// <summary>
        /// Added as Request by:[name] only when neither null nor empty; the constructors leave it
        /// empty, so no user part appears until it is set.
        /// </summary>
        public string UserName = MESSAGE_TRANS_START;

        #endregion

        #region Constructors

        /// <summary>
        /// Leaves Logger null, so Logger must be assigned, or an ILog passed to each call, before
        /// anything is logged.
        /// </summary>
        public TransactionLogger()
            : this(null, MESSAGE_TRANS_START)
        {
        }

        public TransactionLogger(ILog logger)
            : this(logger, MESSAGE_TRANS_START)
        {
        }

        /// <summary>
        /// MethodName is placed after the optional start text, or after the Begin or End word, on
        /// every line this instance writes.
        /// </summary>
        public TransactionLogger(ILog logger, String methodName)
        {
            Logger = logger;
            MethodName = methodName;
        }

        #endregion

        #region Methods

        #region GetSpaceIfNotEmpty

        /// <summary>
        /// Gives the separator to put before the next part: a space once the message already has
        /// text, otherwise nothing, so a line never begins with a space. Example: "" gives "" and
        /// "Save" gives " ". A null message throws, since Length is read.
        /// </summary>
        protected virtual string GetSpaceIfNotEmpty(string message)
        {
            return (message.Length != 0) ? " " : "";
        }

        #endregion GetSpaceIfNotEmpty

        #region Log

        /// <summary>
        /// Each short Log overload supplies the instance Logger, parameters off and an empty start
        /// text where the caller gives none. Each one ends in the full five-argument Log.
        /// </summary>
        public virtual void Log()
        {
            Log(MESSAGE_TRANS_START, Logger, DEFAULT_LOG_PARAMETERS, MESSAGE_TRANS_START);
        }

        public virtual void Log(string logMessage)
        {
            Log(logMessage, Logger, DEFAULT_LOG_PARAMETERS, MESSAGE_TRANS_START);
        }

        public virtual void Log(string logMessage, string startMessage)
        {
            Log(logMessage, Logger, DEFAULT_LOG_PARAMETERS, startMessage, MESSAGE_TRANS_START);
        }

        public virtual void Log(string logMessage, string startMessage, string endMessage)
        {
            Log(logMessage, Logger, DEFAULT_LOG_PARAMETERS, startMessage, endMessage);
        }


        public virtual void Log(string logMessage, ILog logger)
        {
            Log(logMessage, logger, DEFAULT_LOG_PARAMETERS, MESSAGE_TRANS_START);
        }

        public virtual void Log(string logMessage, ILog logger, string startMessage)
        {
            Log(logMessage, logger, DEFAULT_LOG_PARAMETERS, startMessage, MESSAGE_TRANS_START);
        }

        public virtual void Log(string logMessage, ILog logger, string startMessage, string endMessage)
        {
            Log(logMessage, logger, DEFAULT_LOG_PARAMETERS, startMessage, endMessage);
        }


        public virtual void Log(string logMessage, bool logParameters)
        {
            Log(logMessage, Logger, logParameters, MESSAGE_TRANS_START);
        }

        public virtual void Log(string logMessage, bool logParameters, string startMessage)
        {
            Log(logMessage, Logger, logParameters, startMessage, MESSAGE_TRANS_START);
        }

        public virtual void Log(string logMessage, bool logParameters, string startMessage, string endMessage)
        {
            Log(logMessage, Logger, logParameters, startMessage, endMessage);
        }


        public virtual void Log(string logMessage, ILog logger, bool logParameters)
        {
            Log(logMessage, logger, logParameters, MESSAGE_TRANS_START);
        }

        public virtual void Log(string logMessage, ILog logger, bool logParameters, string startMessage)
        {
            Log(logMessage, logger, logParameters, startMessage, MESSAGE_TRANS_START);
        }

        /// <summary>
        /// Builds one Debug line in this order: start text, MethodName, ID, logMessage, parameters,
        /// user. Example: MethodName Save, ID 3, logMessage ok and UserName u1, with the other
        /// values at their defaults, give Save 3 ok Request by:[u1].
        /// </summary>
        public virtual void Log(string logMessage, ILog logger, bool logParameters, string startMessage, string endMessage)
        {
            // The field is swapped rather than a local used. The given logger serves this call
            // only, and the instance's own logger is back once the line is written.
            ILog origLogger = Logger;
            //Reset local logger to the new one passed
            Logger = logger;
            string message = MESSAGE_TRANS_START;

            message += startMessage;
            message += GetSpaceIfNotEmpty(message) + MethodName;
            if (LogID)
            {
                message += GetSpaceIfNotEmpty(message) + ID.ToString();
            }
            // A blank or whitespace-only message is skipped, so no stray space is added. A null
            // logMessage throws here.
            if (logMessage.Trim().Length != 0)
            {
                message += GetSpaceIfNotEmpty(message) + logMessage;
            }
            if (logParameters && ParametersCollection.Count > 0)
            {
                // Parameters need both the flag and a non-empty dictionary; an empty dictionary
                // adds nothing, not empty parentheses.
                message += GetSpaceIfNotEmpty(message) + MESSAGE_PARAMS_CONTAINER.Replace(MESSAGE_DATA_REPLACE, EnumarableToString.ToLog(ParametersCollection));
            }
            if (UserName != null && UserName.Length != 0)
            {
                message += GetSpaceIfNotEmpty(message) + MESSAGE_USER_CONTAINER.Replace(MESSAGE_DATA_REPLACE, UserName);
            }
            // Written at Debug level, so the line shows only where the log4net configuration lets
            // Debug through.
            Logger.Debug(message);
            //Reset the logger to its original configuration
            Logger = origLogger;
        }

        #endregion

        #region Error Handle

        #region Log

        /// <summary>
        /// The exception overloads default the same way and end in the four-argument Log below,
        /// which takes no end text.
        /// </summary>
        public virtual void Log(Exception exception)
        {
            Log(exception, Logger, DEFAULT_LOG_PARAMETERS, MESSAGE_TRANS_START);
        }

        public virtual void Log(Exception exception, string startMessage)
        {
            Log(exception, Logger, DEFAULT_LOG_PARAMETERS, startMessage);
        }

        public virtual void Log(Exception exception, ILog logger)
        {
            Log(exception, logger, DEFAULT_LOG_PARAMETERS, MESSAGE_TRANS_START);
        }

        public virtual void Log(Exception exception, ILog logger, string startMessage)
        {
            Log(exception, logger, DEFAULT_LOG_PARAMETERS, startMessage);
        }


        public virtual void Log(Exception exception, bool logParameters)
        {
            Log(exception, Logger, logParameters, MESSAGE_TRANS_START);
        }

        public virtual void Log(Exception exception, bool logParameters, string startMessage)
        {
            Log(exception, Logger, logParameters, startMessage);
        }

        public virtual void Log(Exception exception, ILog logger, bool logParameters)
        {
            Log(exception, logger, logParameters, MESSAGE_TRANS_START);
        }

        /// <summary>
        /// Writes two lines. The first is a Debug line that puts the exception's Message in square
        /// brackets after the word Error. The second is an Error line without the start text that
        /// hands the exception object itself to log4net. Example: MethodName Save, ID 3 and Message
        /// boom give Save 3 Error [boom], then Save 3 Error together with the exception.
        /// </summary>
        public virtual void Log(Exception exception, ILog logger, bool logParameters, string startMessage)
        {
            ILog origLogger = Logger;
            //Reset local logger to the new one passed
            Logger = logger;
            string message = MESSAGE_TRANS_START;
            message += startMessage;
            message += GetSpaceIfNotEmpty(message) + MethodName;
            if (LogID)
            {
                message += GetSpaceIfNotEmpty(message) + ID.ToString();
            }
            message += GetSpaceIfNotEmpty(message) + MESSAGE_ERROR;
            if (logParameters && ParametersCollection.Count > 0)
            {
                message += GetSpaceIfNotEmpty(message) + MESSAGE_PARAMS_CONTAINER.Replace(MESSAGE_DATA_REPLACE, EnumarableToString.ToLog(ParametersCollection));
            }
            // A null exception throws here, before either line is written.
            message += GetSpaceIfNotEmpty(message) + MESSAGE_EXCEPTION_CONTAINER.Replace(MESSAGE_DATA_REPLACE, exception.Message);
            Logger.Debug(message);

            // Restarting from the empty base drops startMessage from the second line, while
            // MethodName, ID, Error and parameters are repeated.
            message = MESSAGE_TRANS_START;
            message += GetSpaceIfNotEmpty(message) + MethodName;
            if (LogID)
            {
                message += GetSpaceIfNotEmpty(message) + ID.ToString();
            }
            message += GetSpaceIfNotEmpty(message) + MESSAGE_ERROR;
            if (logParameters && ParametersCollection.Count > 0)
            {
                message += GetSpaceIfNotEmpty(message) + MESSAGE_PARAMS_CONTAINER.Replace(MESSAGE_DATA_REPLACE, EnumarableToString.ToLog(ParametersCollection));
            }
            Logger.Error(message, exception);
            //Reset the logger to its original configuration
            Logger = origLogger;
        }

        #endregion

        #endregion

        #region LogBegin

        /// <summary>
        /// Begin overloads turn parameters on by default through DEFAULT_LOG_PARAMETERS_BEGIN, so a
        /// begin line records the inputs unless a caller passes false.
        /// </summary>
        public virtual void LogBegin()
        {
            LogBegin(MESSAGE_TRANS_START, Logger, DEFAULT_LOG_PARAMETERS_BEGIN, MESSAGE_TRANS_START);
        }

        public virtual void LogBegin(string logMessage)
        {
            LogBegin(logMessage, Logger, DEFAULT_LOG_PARAMETERS_BEGIN, MESSAGE_TRANS_START);
        }

        public virtual void LogBegin(string logMessage, string startMessage)
        {
            LogBegin(logMessage, Logger, DEFAULT_LOG_PARAMETERS_BEGIN, startMessage, MESSAGE_TRANS_START);
        }

        public virtual void LogBegin(string logMessage, string startMessage, string endMessage)
        {
            LogBegin(logMessage, Logger, DEFAULT_LOG_PARAMETERS_BEGIN, startMessage, endMessage);
        }


        public virtual void LogBegin(string logMessage, ILog logger)
        {
            LogBegin(logMessage, logger, DEFAULT_LOG_PARAMETERS_BEGIN, MESSAGE_TRANS_START);
        }

        public virtual void LogBegin(string logMessage, ILog logger, string startMessage)
        {
            LogBegin(logMessage, logger, DEFAULT_LOG_PARAMETERS_BEGIN, startMessage, MESSAGE_TRANS_START);
        }

        public virtual void LogBegin(string logMessage, ILog logger, string startMessage, string endMessage)
        {
            LogBegin(logMessage, logger, DEFAULT_LOG_PARAMETERS_BEGIN, startMessage, endMessage);
        }


        public virtual void LogBegin(string logMessage, bool logParameters)
        {
            LogBegin(logMessage, Logger, logParameters, MESSAGE_TRANS_START);
        }

        public virtual void LogBegin(string logMessage, bool logParameters, string startMessage)
        {
            LogBegin(logMessage, Logger, logParameters, startMessage, MESSAGE_TRANS_START);
        }

        public virtual void LogBegin(string logMessage, bool logParameters, string startMessage, string endMessage)
        {
            LogBegin(logMessage, Logger, logParameters, startMessage, endMessage);
        }


        public virtual void LogBegin(string logMessage, ILog logger, bool logParameters)
        {
            LogBegin(logMessage, logger, logParameters, MESSAGE_TRANS_START);
        }

        public virtual void LogBegin(string logMessage, ILog logger, bool logParameters, string startMessage)
        {
            LogBegin(logMessage, logger, logParameters, startMessage, MESSAGE_TRANS_START);
        }

        /// <summary>
        /// Pushes logMessage and writes one Debug line: start text, LogBeginMessage and MethodName,
        /// ID, logMessage, parameters, user, then end text. Example: MethodName Save, ID 3,
        /// logMessage order and no parameters or user give Begin Save 3 order, followed by the end
        /// text.
        /// </summary>
        public virtual void LogBegin(string logMessage, ILog logger, bool logParameters, string startMessage, string endMessage)
        {
            ILog origLogger = Logger;
            //Reset local logger to the new one passed
            Logger = logger;
            // Pushed before anything else and even when blank, so every LogBegin leaves exactly
            // one entry for the LogEnd that closes it.
            BeginEndMessagesStack.Push(logMessage);

            string message = MESSAGE_TRANS_START;
            message += startMessage;
            // The space between the Begin word and MethodName is literal, not from
            // GetSpaceIfNotEmpty, so it is present even when MethodName is empty.
            message += GetSpaceIfNotEmpty(message) + LogBeginMessage + " " + MethodName;
            if (LogID)
            {
                message += GetSpaceIfNotEmpty(message) + ID.ToString();
            }
            // The pushed text is not trimmed; only this test trims it, and a null logMessage
            // throws here after the push.
            if (logMessage.Trim().Length != 0)
            {
                message += GetSpaceIfNotEmpty(message) + logMessage;
            }
            if (logParameters && ParametersCollection.Count > 0)
            {
                message += GetSpaceIfNotEmpty(message) + MESSAGE_PARAMS_CONTAINER.Replace(MESSAGE_DATA_REPLACE, EnumarableToString.ToLog(ParametersCollection));
            }
            if (UserName != null && UserName.Length != 0)
            {
                message += GetSpaceIfNotEmpty(message) + MESSAGE_USER_CONTAINER.Replace(MESSAGE_DATA_REPLACE, UserName);
            }
            message += GetSpaceIfNotEmpty(message) + endMessage;
            Logger.Debug(message);
            //Reset the logger to its original configuration
            Logger = origLogger;
        }

        #endregion

        #region LogEnd

        #region LogEnd(ILog logger, bool logParameters, string startMessage, string endMessage)

        /// <summary>
        /// Default-filling overloads for a normal end. Each ends in the four-argument LogEnd, with
        /// parameters off unless the caller passes them.
        /// </summary>
        public virtual void LogEnd()
        {
            LogEnd(Logger, DEFAULT_LOG_PARAMETERS, MESSAGE_TRANS_END);
        }

        public virtual void LogEnd(string startMessage)
        {
            LogEnd(Logger, DEFAULT_LOG_PARAMETERS, startMessage, MESSAGE_TRANS_END);
        }

        public virtual void LogEnd(string startMessage, string endMessage)
        {
            LogEnd(Logger, DEFAULT_LOG_PARAMETERS, startMessage, endMessage);
        }


        public virtual void LogEnd(ILog logger)
        {
            LogEnd(logger, DEFAULT_LOG_PARAMETERS, MESSAGE_TRANS_END, MESSAGE_TRANS_END);
        }

        public virtual void LogEnd(ILog logger, string startMessage)
        {
            LogEnd(logger, DEFAULT_LOG_PARAMETERS, startMessage, MESSAGE_TRANS_END);
        }

        public virtual void LogEnd(ILog logger, string startMessage, string endMessage)
        {
            LogEnd(logger, DEFAULT_LOG_PARAMETERS, startMessage, endMessage);
        }


        public virtual void LogEnd(bool logParameters)
        {
            LogEnd(Logger, logParameters, MESSAGE_TRANS_END, MESSAGE_TRANS_END);
        }

        public virtual void LogEnd(bool logParameters, string startMessage)
        {
            LogEnd(Logger, logParameters, startMessage, MESSAGE_TRANS_END);
        }

        public virtual void LogEnd(bool logParameters, string startMessage, string endMessage)
        {
            LogEnd(Logger, logParameters, startMessage, endMessage);
        }


        public virtual void LogEnd(ILog logger, bool logParameters)
        {
            LogEnd(logger, logParameters, MESSAGE_TRANS_END, MESSAGE_TRANS_END);
        }

        public virtual void LogEnd(ILog logger, bool logParameters, string startMessage)
        {
            LogEnd(logger, logParameters, startMessage, MESSAGE_TRANS_END);
        }

        /// <summary>
        /// End line for a normal exit: LogEndMessage, the method name and the popped begin text, so
        /// it can be matched to its begin line.
        /// </summary>
        public virtual void LogEnd(ILog logger, bool logParameters, string startMessage, string endMessage)
        {
            ILog origLogger = this.Logger;
            //Reset local logger to the new one passed
            Logger = logger;
            //Pop the corresponding beginMessage out of the stack to be used in the end message
            string beginMessage = BeginEndMessagesStack.Pop();

            string message = MESSAGE_TRANS_START;
            message += startMessage;
            message += GetSpaceIfNotEmpty(message) + LogEndMessage + " " + MethodName;
            // The popped begin text goes right after MethodName and before the ID, the reverse of
            // LogBegin, where the ID comes first. Example: a begin text of order on Save with ID 3
            // gives End Save order 3. A blank begin text is skipped.
            if (beginMessage.Trim().Length != 0)
            {
                message += GetSpaceIfNotEmpty(message) + beginMessage;
            }
            if (LogID)
            {
                message += GetSpaceIfNotEmpty(message) + ID.ToString();
            }
            if (logParameters && ParametersCollection.Count > 0)
            {
                message += GetSpaceIfNotEmpty(message) + MESSAGE_PARAMS_CONTAINER.Replace(MESSAGE_DATA_REPLACE, EnumarableToString.ToLog(ParametersCollection));
            }
            if (UserName != null && UserName.Length != 0)
            {
                message += GetSpaceIfNotEmpty(message) + MESSAGE_USER_CONTAINER.Replace(MESSAGE_DATA_REPLACE, UserName);
            }
            message += GetSpaceIfNotEmpty(message) + endMessage;
            Logger.Debug(message);
            //Reset the logger to its original configuration
            Logger = origLogger;
        }

        #endregion LogEnd(ILog logger, bool logParameters, string startMessage, string endMessage)

        #region LogEnd(ILog logger, bool logParameters, Exception ex, string logMessage)

        /// <summary>
        /// Exception end overloads. Where no logMessage is given it defaults to empty and
        /// parameters default to off.
        /// </summary>
        public virtual void LogEnd(Exception ex)
        {
            LogEnd(Logger, DEFAULT_LOG_PARAMETERS, ex, MESSAGE_TRANS_END);
        }

        public virtual void LogEnd(Exception ex, string logMessage)
        {
            LogEnd(Logger, DEFAULT_LOG_PARAMETERS, ex, logMessage);
        }


        public virtual void LogEnd(ILog logger, Exception ex)
        {
            LogEnd(logger, DEFAULT_LOG_PARAMETERS, ex, MESSAGE_TRANS_END);
        }

        public virtual void LogEnd(ILog logger, Exception ex, string logMessage)
        {
            LogEnd(logger, DEFAULT_LOG_PARAMETERS, ex, logMessage);
        }


        public virtual void LogEnd(bool logParameters, Exception ex)
        {
            LogEnd(Logger, logParameters, ex, MESSAGE_TRANS_END);
        }

        public virtual void LogEnd(bool logParameters, Exception ex, string logMessage)
        {
            LogEnd(Logger, logParameters, ex, logMessage);
        }


        public virtual void LogEnd(ILog logger, bool logParameters, Exception ex)
        {
            LogEnd(logger, logParameters, ex, MESSAGE_TRANS_END);
        }

        /// <summary>
        /// Pops the begin text like the normal LogEnd but takes no start or end text. The line
        /// holds the End word, MethodName, ID, logMessage, the exception message, then the begin
        /// text, parameters and user. It is written at Debug, and then Error receives the exception
        /// object.
        /// </summary>
        public virtual void LogEnd(ILog logger, bool logParameters, Exception ex, string logMessage)
        {
            ILog origLogger = Logger;
            //Reset local logger to the new one passed
            Logger = logger;
            //Pop the corresponding beginMessage out of the stack to be used in the end message
            string beginMessage = BeginEndMessagesStack.Pop();

            string message = MESSAGE_TRANS_START;
            message += LogEndMessage + " " + MethodName;
            if (LogID)
            {
                message += GetSpaceIfNotEmpty(message) + ID.ToString();
            }
            // Unlike the other methods, this adds logMessage without a blank check.
            message += GetSpaceIfNotEmpty(message) + logMessage;
            // ex must be non-null, since its Message is read here.
            message += GetSpaceIfNotEmpty(message) + " [Exception: " + ex.Message + "]";
            if (beginMessage.Trim().Length != 0)
            {
                message += GetSpaceIfNotEmpty(message) + beginMessage;
            }
            if (logParameters && ParametersCollection.Count > 0)
            {
                message += GetSpaceIfNotEmpty(message) + MESSAGE_PARAMS_CONTAINER.Replace(MESSAGE_DATA_REPLACE, EnumarableToString.ToLog(ParametersCollection));
            }
            if (UserName != null && UserName.Length != 0)
            {
                message += GetSpaceIfNotEmpty(message) + MESSAGE_USER_CONTAINER.Replace(MESSAGE_DATA_REPLACE, UserName);
            }
            Logger.Debug(message);
            // The Debug line ties the failure to its begin text and parameters. This call passes
            // the exception itself, on its own line, with none of that context.
            Logger.Error(ex);
            //Reset the logger to its original configuration
            Logger = origLogger;
        }

        #endregion LogEnd(ILog logger, bool logParameters, Exception ex, string logMessage)

        #region LogEnd(ILog logger, bool logParameters, Response<RType> response, string logMessage)

        /// <summary>
        /// Response end overloads. logMessage defaults to empty and parameters default to off.
        /// </summary>
        public virtual void LogEnd<RType>(Response<RType> response)
        {
            LogEnd(Logger, DEFAULT_LOG_PARAMETERS, response, MESSAGE_TRANS_END);
        }

        public virtual void LogEnd<RType>(Response<RType> response, string logMessage)
        {
            LogEnd(Logger, DEFAULT_LOG_PARAMETERS, response, logMessage);
        }


        public virtual void LogEnd<RType>(ILog logger, Response<RType> response)
        {
            LogEnd(logger, DEFAULT_LOG_PARAMETERS, response, MESSAGE_TRANS_END);
        }

        public virtual void LogEnd<RType>(ILog logger, Response<RType> response, string logMessage)
        {
            LogEnd(logger, DEFAULT_LOG_PARAMETERS, response, logMessage);
        }


        public virtual void LogEnd<RType>(bool logParameters, Response<RType> response)
        {
            LogEnd(Logger, logParameters, response, MESSAGE_TRANS_END);
        }

        public virtual void LogEnd<RType>(bool logParameters, Response<RType> response, string logMessage)
        {
            LogEnd(Logger, logParameters, response, logMessage);
        }


        public virtual void LogEnd<RType>(ILog logger, bool logParameters, Response<RType> response)
        {
            LogEnd(logger, logParameters, response, MESSAGE_TRANS_END);
        }

        /// <summary>
        /// Ends an operation that returned a Response. A successful response adds nothing, while a
        /// failed one adds its message and, if present, the inner exception message.
        /// </summary>
        public virtual void LogEnd<RType>(ILog logger, bool logParameters, Response<RType> response, string logMessage)
        {
            ILog origLogger = Logger;
            //Reset local logger to the new one passed
            Logger = logger;
            //Pop the corresponding beginMessage out of the stack to be used in the end message
            string beginMessage = BeginEndMessagesStack.Pop();

            string message = MESSAGE_TRANS_START;
            message += LogEndMessage + " " + MethodName;
            if (LogID)
            {
                message += GetSpaceIfNotEmpty(message) + ID.ToString();
            }
            message += GetSpaceIfNotEmpty(message) + logMessage;
            // Example: a failed response with Message Not found and no exception adds [Response:
            // 'Not found'].; when it has an exception, Exception: and that exception's Message
            // follow inside the brackets. Failures are written at Debug only, with no Error call.
            // response must be non-null.
            message += GetSpaceIfNotEmpty(message) +
                       (response.Success ? MESSAGE_TRANS_END :
                           (response.Exception != null ? string.Format(" [Response: '{0}', Exception: '{1}'].", response.Message, response.Exception.Message) :
                               string.Format(" [Response: '{0}'].", response.Message)
                           )
                       );
            // As in the exception end, the begin text follows the outcome rather than MethodName,
            // so it comes after the ID and logMessage.
            if (beginMessage.Trim().Length != 0)
            {
                message += GetSpaceIfNotEmpty(message) + beginMessage;
            }
            if (logParameters && ParametersCollection.Count > 0)
            {
                message += GetSpaceIfNotEmpty(message) + MESSAGE_PARAMS_CONTAINER.Replace(MESSAGE_DATA_REPLACE, EnumarableToString.ToLog(ParametersCollection));
            }
            if (UserName != null && UserName.Length != 0)
            {
                message += GetSpaceIfNotEmpty(message) + MESSAGE_USER_CONTAINER.Replace(MESSAGE_DATA_REPLACE, UserName);
            }
            Logger.Debug(message);
            //Reset the logger to its original configuration
            Logger = origLogger;
        }

        #endregion LogEnd(ILog logger, bool logParameters, Response<RType> response, string logMessage)

        #endregion

        #endregion
    }
}
