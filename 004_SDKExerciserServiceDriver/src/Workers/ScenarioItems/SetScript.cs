/*
 * Sets an app's load script as one scenario step. The constructor supplies a working default
 * script and an empty modifier list. ExecuteAction rejects a blank script and copies Script into a
 * local variable. It then runs every modifier over that copy, in list order, passing the session
 * number and user name. Finally it queues SetScriptAsync on the session's document and awaits all
 * queued tasks, with start and end notifications around the work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SDKExerciserService.Driver.Common;
using SDKExerciserService.Driver.Exceptions;
using SDKExerciserService.Driver.Workers;


namespace SDKExerciserService.Driver.Workers.ScenarioItems
{
    /// <summary>
    /// Sets the text of the reload script.
    /// </summary>
    [TranslatableDescription("ScenarioItems_SetScript")]
    public class SetScript : ScenarioItem
    {
        #region Public members

        /// <summary>
        /// Contains the script to set.
        /// </summary>
        [TranslatableDescription("ScenarioItems_SetScript_Script")]
        public string Script { get; set; }

        /// <summary>
        /// (Optional) List of modifiers
        /// </summary>
        [TranslatableDescription("ScenarioItems_SetScript_SetScriptModifier")]
        public IEnumerable<SetScriptmodifier> Modifiers { get; set; }

        /// <summary>
        /// Return action name for workers description.
        /// </summary>
        public override string Action
        {
            get
            {
                return "SetScript";
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// The defaults let a newly created item run with no further configuration.
        /// </summary>
        public SetScript()
        {
            // The default script sets locale and format variables, then builds three generated
            // tables. Transactions draws TransID 1 to 1000, and each ID keeps adding lines while
            // Rand() is at most 0.5, so it always has at least one line. The Rand() calls make
            // every reload produce different data.
            Script = "///$tab Main\r\n" +
                     "SET ThousandSep=',';\r\n" +
                     "SET DecimalSep='.';\r\n" +
                     "SET MoneyThousandSep=',';\r\n" +
                     "SET MoneyDecimalSep='.';\r\n" +
                     "SET MoneyFormat='$#,##0.00;($#,##0.00)';\r\n" +
                     "SET TimeFormat='h:mm:ss TT';\r\n" +
                     "SET DateFormat='M/D/YYYY';\r\n" +
                     "SET TimestampFormat='M/D/YYYY h:mm:ss[.fff] TT';\r\n" +
                     "SET MonthNames='Jan;Feb;Mar;Apr;May;Jun;Jul;Aug;Sep;Oct;Nov;Dec';\r\n" +
                     "SET DayNames='Mon;Tue;Wed;Thu;Fri;Sat;Sun';\r\n" +
                     "SET LongMonthNames='January;February;March;April;May;June;July;August;September;October;November;December';\r\n" +
                     "SET LongDayNames='Monday;Tuesday;Wednesday;Thursday;Friday;Saturday;Sunday';\r\n" +
                     "SET FirstWeekDay=6;\r\n" +
                     "SET BrokenWeeks=1;\r\n" +
                     "SET ReferenceDay=0;\r\n" +
                     "SET FirstMonthOfYear=1;\r\n" +
                     "SET CollationLocale='en-US';\r\n" +
                     "\r\n" +
                     "Characters:\r\n" +
                     "Load Chr(RecNo()+Ord('A')-1) as Alpha, RecNo() as Num autogenerate 26;\r\n" +
                     " \r\n" +
                     "ASCII:\r\n" +
                     "Load \r\n" +
                     " if(RecNo()>=65 and RecNo()<=90,RecNo()-64) as Num,\r\n" +
                     " Chr(RecNo()) as AsciiAlpha, \r\n" +
                     " RecNo() as AsciiNum\r\n" +
                     "autogenerate 255\r\n" +
                     " Where (RecNo()>=32 and RecNo()<=126) or RecNo()>=160 ;\r\n" +
                     " \r\n" +
                     "Transactions:\r\n" +
                     "Load\r\n" +
                     " TransLineID, \r\n" +
                     " TransID,\r\n" +
                     " mod(TransID,26)+1 as Num,\r\n" +
                     " Pick(Ceil(3*Rand1),'A','B','C') as Dim1,\r\n" +
                     " Pick(Ceil(6*Rand1),'a','b','c','d','e','f') as Dim2,\r\n" +
                     " Pick(Ceil(3*Rand()),'X','Y','Z') as Dim3,\r\n" +
                     " Round(1000*Rand()*Rand()*Rand1) as Expression1,\r\n" +
                     " Round(  10*Rand()*Rand()*Rand1) as Expression2,\r\n" +
                     " Round(Rand()*Rand1,0.00001) as Expression3;\r\n" +
                     "Load \r\n" +
                     " Rand() as Rand1,\r\n" +
                     " IterNo() as TransLineID,\r\n" +
                     " RecNo() as TransID\r\n" +
                     "Autogenerate 1000\r\n" +
                     " While Rand()<=0.5 or IterNo()=1;\r\n" +
                     "\r\n" +
                     " Comment Field Dim1 With \"This is a field comment\";";
            // Empty rather than null, so the modifier loop does nothing by default. Modifiers has
            // a public setter, so ExecuteAction still checks for null.
            Modifiers = Enumerable.Empty<SetScriptmodifier>();
        }

        #endregion

        #region Execute action

        /// <summary>
        /// The start notification is sent only after validation, and the end notification only if
        /// the wait completes.
        /// </summary>
        public override async Task ExecuteAction(int itemNumber)
        {
            // A null, empty or whitespace-only script fails here, before any start notification,
            // so no start/end pair is logged for it.
            if (string.IsNullOrWhiteSpace(Script)) { throw new ScenarioException("No script provided for set script action"); }

            // store in "intermediate" variable so that we can run several scenarios in Scenario Group using the same scenario configuration, i.e. no modification of the action properties.
            var script = Script;

            // Start action and get an id to the action
            var actionId = DoNotifyStartAction(itemNumber);

            // If there are any modifications to the script, process them first
            if (Modifiers != null)
            {
                // Order matters: each modifier receives the text already changed by the modifiers
                // before it.
                foreach (var item in Modifiers)
                {
                    // Passed by ref, the local copy is rewritten in place while the Script
                    // property stays untouched.
                    item.Modify(ref script, State.SessionNumber, State.UserName);
                }
            }

            // set script and wait for it to finish
            State.EnqueueTask(State.Doc.SetScriptAsync(script));
            // WaitAll awaits every task queued on the session state, not only this SetScriptAsync.
            await State.WaitAll();

            // This line is skipped if WaitAll throws, so a failed set leaves the action with a
            // start notification but no end.
            DoNotifyEndAction(itemNumber, actionId);
        }

        #endregion
    }
}
