/*
 * Repeatedly sends one chosen kind of request to the app, either a version query or a switch to a
 * random sheet, pausing Delay milliseconds after each send. ExecuteAction builds the per-message
 * function with CreateMsgFunc and then loops until Iterations sends are done, or without a count
 * limit when Iterations is negative. A one-shot timer set from Timeout, in seconds, can end the
 * loop early by setting _timerElapsed. Queued work is drained with State.WaitAll before the end is
 * logged, and each message reports its own start and end.
 */
namespace SDKExerciserService.Driver.Workers.ScenarioItems
{
  using Common;
  using Exceptions;
  using Extensions;
  using Logging;
  using System;
  using System.Linq;
  using System.Threading.Tasks;
  using System.Timers;

  [TranslatableDescription("ScenarioItems_MessageLoop")]
  public class MessageLoop : ScenarioItem
  {
    [TranslatableDescription("ScenarioItems_MessageLoop_Iterations")]
    public long Iterations { get; set; }

    [TranslatableDescription("ScenarioItems_MessageLoop_Timeout")]
    public long Timeout { get; set; }

    [TranslatableDescription("ScenarioItems_MessageLoop_Delay")]
    public long Delay { get; set; }

    [TranslatableDescription("ScenarioItems_MessageLoop_Message")]
    public MessageType Message { get; set; }

    /// <summary>
    /// Defaults are one send, no timeout (any Timeout of zero or less creates no timer) and 10
    /// seconds between sends.
    /// </summary>
    public MessageLoop()
    {
      Iterations = 1;
      Timeout = -1;
      Delay = 10000;
      _timerElapsed = false;
      Message = MessageType.QvVersion;
    }

    /// <summary>
    /// Written by the timer's Elapsed callback and read by the loop; it is reset at the start of
    /// every run.
    /// </summary>
    private bool _timerElapsed;

    public override string Action => _action;
    private string _action = "MessageLoop";

    /// <summary>
    /// Only the NuclearInteger overload can run this item; the int overload always throws.
    /// </summary>
    public override Task ExecuteAction(int itemNumber)
    {
      throw new ScenarioException("ExecuteAction(int) illegal for scenario method<MessageLoop>");
    }

    public override async Task ExecuteAction(NuclearInteger itemNumber)
    {
      ScenarioLogger.LogInfo(nameof(MessageLoop), "Start", State.ApplicationName);
      // From the first run on, Action reports the message name rather than "MessageLoop".
      _action = Message.ToString();
      var sendMsg = CreateMsgFunc(itemNumber);
      if (sendMsg == null)
      {
        throw new NotImplementedException($"Message {Message} not implemented for MessageLoop");
      }

      _timerElapsed = false;
      Timer timer = null;
      if (Timeout > 0)
      {
        // Interval is in milliseconds, so Timeout 30 gives 30000; AutoReset false makes the timer
        // fire once.
        timer = new Timer { AutoReset = false, Interval = Timeout * 1000, Enabled = true };
      }

      var setElapsed = new ElapsedEventHandler((sender, args) => { _timerElapsed = true; });
      if (timer != null)
      {
        timer.Elapsed += setElapsed;
      }
      // With a negative Iterations only the timer or cancellation of the delay's token ends the
      // loop; with no timer as well, only cancellation ends it.
      for (var i = 0; Iterations < 0 || i < Iterations; i++)
      {
        await sendMsg().ConfigureAwait(false);
        await Task.Delay(TimeSpan.FromMilliseconds(Delay), State.CancellationToken).ConfigureAwait(false);
        // The flag is checked only after a send and its delay, so Timeout 25 with Delay 10000
        // stops after about the third pass, near 30 seconds.
        if (_timerElapsed)
        {
          break;
        }
      }
      if (timer != null)
      {
        // Detaching stops a later timer event from setting the flag once the loop is done.
        timer.Elapsed -= setElapsed;
      }
      await State.WaitAll();
      ScenarioLogger.LogInfo(nameof(MessageLoop), "End", State.ApplicationName);
    }

    private Func<Task> CreateMsgFunc(NuclearInteger itemNumber)
    {
      switch (Message)
      {
        case MessageType.QvVersion:
          return async () =>
          {
            // Each send takes its own item number so its start and end notifications pair up.
            var localItemNumber = itemNumber.Increment;
            var actionId = DoNotifyStartAction(localItemNumber);
            // The end notification runs as a continuation of the queued version query, and the
            // WaitAll below makes each send finish before the loop's delay begins.
            State.EnqueueTask(State.App.QvVersionAsync().EnqueueTask(State)
              .ContinueWith((o) =>
              {
                DoNotifyEndAction(localItemNumber, actionId);
              }, State.CancellationToken, TaskContinuationOptions.DenyChildAttach, TaskScheduler.Current));
            await State.WaitAll();
          };
        case MessageType.RandomChangeSheet:
          return async () =>
          {
            var localItemNumber = itemNumber.Increment;
            var sheetList = (await State.GetSheetListItemsAsync().EnqueueTask(State)).ToList();
            var num = sheetList.Count;
            if (num < 1)
            {
              ScenarioLogger.LogError(State, "No sheets in sheetlist, sheet not changed",
                ScenarioLogger.ErrorLevel.ERROR, Action, objectType: "sheet");
              // Returning skips only this send; the loop goes on with the next iteration.
              return;
            }
            // The upper bound is exclusive: with 3 sheets the index is 0, 1 or 2.
            var randomSheetIndex = State.Random.Next(0, num);
            var sheetId = sheetList.ElementAt(randomSheetIndex).Info.Id;
            // The switch itself is done by a ChangeSheet item that shares this item's State, given
            // the chosen sheet's id.
            var act = new ChangeSheet
            {
              Name = sheetId,
              State = State
            };
            await act.ExecuteAction(localItemNumber);
          };
        default:
          // A null result makes ExecuteAction throw NotImplementedException before any send.
          return null;
      }
    }


    public enum MessageType
    {
      [TranslatableDescription("ScenarioItems_MessageLoop_MessageType_QvVersion")]
      QvVersion,
      RandomChangeSheet, // This will change to a random sheet
    }
  }
}
