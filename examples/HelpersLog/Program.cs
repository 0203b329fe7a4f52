using System.Collections.Generic;
using Helpers.Common;
using Helpers.Log;

namespace Examples.HelpersLog
{
    /// <summary>
    /// Logs one operation through the configuration in HelpersLog.config, which Logger.GetLogger
    /// finds next to the program.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            var transaction = new TransactionLogger(Logger.GetLogger("Example"), "SaveOrder");
            transaction.UserName = "bob";
            transaction.ParametersCollection.Add("item", "bolt");
            transaction.ParametersCollection.Add("qty", 3);

            transaction.LogBegin("order");
            transaction.Log("stock checked", true);
            transaction.LogEnd(new Response<int> { Success = true, Result = 42 });
        }
    }
}
