/*
 * Creates a data connection in the open app from the item's name, connection string, credentials
 * and type. ExecuteAction sends the start notification, puts the engine call and its
 * error-handling continuation on State's task queue, waits on State.WaitAll and then sends the end
 * notification. An engine error with code 2000 becomes a warning, which the log text reports as an
 * existing connector, and the scenario goes on. Every other failure is rethrown from the
 * continuation.
 */
using System.Linq;
using System.Threading.Tasks;
using Qlik.Engine;
using SDKExerciserService.Driver.Common;
using SDKExerciserService.Driver.Exceptions;
using SDKExerciserService.Driver.Logging;

namespace SDKExerciserService.Driver.Workers.ScenarioItems
{
    [TranslatableDescription("ScenarioItems_CreateConnector")]
    public class CreateConnector : ScenarioItem
    {
        [TranslatableDescription("ScenarioItems_CreateConnector_Name")]
        public string Name { get; set; }

        [TranslatableDescription("ScenarioItems_CreateConnector_ConnectionString")]
        public string ConnectionString { get; set; }

        [TranslatableDescription("ScenarioItems_CreateConnector_UserName")]
        public string UserName { get; set; }

        [TranslatableDescription("ScenarioItems_CreateConnector_Password")]
        public string Password { get; set; }

        [TranslatableDescription("ScenarioItems_CreateConnector_Type")]
        public string Type { get; set; }

        /// <summary>
        /// All five settings start as empty strings, so a connection built from an unconfigured
        /// item carries empty values rather than nulls.
        /// </summary>
        public CreateConnector()
        {
            ConnectionString = string.Empty;
            UserName = string.Empty;
            Password = string.Empty;
            Type = string.Empty;
            Name = string.Empty;
        }

        public override string Action { get { return "CreateConnector"; } }

        public override async Task ExecuteAction(int itemNumber)
        {
            var actionId = DoNotifyStartAction(itemNumber, Name, "Connector");
            var connection = new Qlik.Engine.Connection()
            {
                ConnectionString = this.ConnectionString,
                Name = this.Name,
                UserName = this.UserName,
                Password = this.Password,
                Type = this.Type
            };

            // The continuation runs whether the engine call succeeds or fails, and does nothing on
            // success. It is bound to State.CancellationToken, so if cancellation is requested
            // before it starts, it ends as canceled without running.
            var createTask = State.Doc.CreateConnectionAsync(connection).ContinueWith(
              task =>
              {
                  if (task.Exception != null)
                  {
                      ErrorHandled handled;
                      var exceptions = CommonMethods.HandleExceptions(task.Exception, State.CancellationToken.IsCancellationRequested, out handled);
                      if (handled == ErrorHandled.Yes)
                      {
                          // Only the first returned exception is inspected. The existing-connector
                          // case applies only when HandleExceptions reports the error as handled
                          // and that first exception is a MethodInvocationException.
                          var engineMethodException = exceptions.ElementAt(0) as MethodInvocationException;
                          if (engineMethodException != null)
                          {
                              if ((int)engineMethodException.InvocationError.Code == 2000)
                              {
                                  ScenarioLogger.LogError("Connector with name " + Name + " already exists, connector not created", ScenarioLogger.ErrorLevel.WARNING);
                                  return;
                              }
                          }
                      }

                      // Rethrowing faults the queued continuation task, so the failure reaches
                      // whatever observes that task.
                      throw task.Exception;
                  }
              }, State.CancellationToken, TaskContinuationOptions.DenyChildAttach, TaskScheduler.Current);

            State.EnqueueTask(createTask);

            await State.WaitAll();

            DoNotifyEndAction(itemNumber, actionId, Name, "Connector");
        }
    }
}
