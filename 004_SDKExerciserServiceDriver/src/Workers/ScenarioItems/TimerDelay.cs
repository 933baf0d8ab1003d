using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using MathNet.Numerics.Distributions;
using Newtonsoft.Json;
using SDKExerciserService.Driver.Common;
using SDKExerciserService.Driver.Exceptions;
using SDKExerciserService.Driver.Logging;

namespace SDKExerciserService.Driver.Workers.ScenarioItems
{
    /// <summary>
    /// This class implements a scenario item for adding a random delay.
    /// Different types of distrbution can be used, e.g. gauusian, poisson, etc. see DistributionType for a list of implemented distributions.
    /// </summary>
    [TranslatableDescription("ScenarioItems_TimerDelay")]
    public class TimerDelay : ScenarioItem
    {
        #region Private members

        /// <summary>
        /// The distribution to use for calculating the timer deley.
        /// </summary>
        public enum DistributionType
        {
            /// <summary>
            /// This distribution always returns the same delay.
            /// Mean is used as delay.
            /// </summary>
            [TranslatableDescription("ScenarioItems_TimerDelay_DistributionType_Constant")]
            Constant,

            /// <summary>
            /// Uses a continous uniform distribution with mean +/- variance.
            /// </summary>
            [TranslatableDescription("ScenarioItems_TimerDelay_DistributionType_Uniform")]
            Uniform,

            /// <summary>
            /// Uses a normal distribution with mean and variance.
            /// </summary>
            [TranslatableDescription("ScenarioItems_TimerDelay_DistributionType_Gaussian")]
            Gaussian,

            /// <summary>
            /// Uses an exponential distribution with mean +/- variance.
            /// </summary>
            [TranslatableDescription("ScenarioItems_TimerDelay_DistributionType_Exponential")]
            Exponential,

            /// <summary>
            /// Uses a poisson distribution with mean.
            /// </summary>
            [TranslatableDescription("ScenarioItems_TimerDelay_DistributionType_Poisson")]
            Poisson,
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="TimerDelay" /> class.
        /// </summary>
        public TimerDelay()
        {
            // Defaults give delays spread evenly between 10 and 15 seconds (12.5 ± 2.5).
            Distribution = DistributionType.Uniform;
            Param1 = 12.5;
            Param2 = 2.5;
        }

        #endregion

        #region Public members

        /// <summary>
        /// First distrubtion parameter; mean.
        /// </summary>
        [TranslatableDescription("ScenarioItems_TimerDelay_Param1")]
        public double Param1 { get; set; }

        /// <summary>
        /// Second distrubtion parameter; standard deviation.
        /// </summary>
        [TranslatableDescription("ScenarioItems_TimerDelay_Param2")]
        public double Param2 { get; set; }

        /// <summary>
        /// The distribution used for generating the timer delay.
        /// </summary>
        [TranslatableDescription("ScenarioItems_TimerDelay_Distribution")]
        public DistributionType Distribution { get; set; }

        /// <summary>
        /// Return action name for workers description.
        /// </summary>
        /// <exception cref="NotImplementedException">If distribution not yet implemented.</exception>
        [JsonIgnore]
        public override string Action
        {
            get
            {
                switch (this.Distribution)
                {
                    case DistributionType.Constant:
                        // Constant, Exponential and Poisson use only Param1, so only that value
                        // appears in the name.
                        return $"TimerDelayItem - Constant({Param1})";
                    case DistributionType.Exponential:
                        return $"TimerDelayItem - Exponential({Param1})";
                    case DistributionType.Gaussian:
                        return $"TimerDelayItem - Gaussian({Param1}:{Param2})";
                    case DistributionType.Uniform:
                        return $"TimerDelayItem - Uniform({Param1}:{Param2})";
                    case DistributionType.Poisson:
                        return $"TimerDelayItem - Poisson({Param1})";
                    default:
                        throw new NotImplementedException($"Timerdelay distribution type {this.Distribution} not yet implemented");
                }
            }
        }

        /// <summary>
        /// Setter for Action property to support serialization.
        /// </summary>
        [JsonProperty("Action")]
        [SuppressMessage("csslint", "no-unused-elements")]
        public string ActionDummy = "TimerDelay";

        #endregion

        #region Private members

        private IDistribution MathDistribution { get; set; }

        #endregion

        #region Public members

        /// <summary>
        /// Set session state allows for accessing properties in session during execute action.
        /// </summary>
        /// <param name="state">session state object</param>
        public override void SetState(SessionState state)
        {
            base.SetState(state);
            // The distribution is built here, not in ExecuteAction, so Param1, Param2 or
            // Distribution changed after SetState have no effect until SetState runs again. Taking
            // the session's Random keeps the draws on the session's own random source.
            this.SetDistribution(state.Random);
        }

        private void SetDistribution(Random randomSource = null)
        {
            switch (this.Distribution)
            {
                case DistributionType.Exponential:
                    // Here the rate 1/Param1 goes to the Exponential constructor as its only parameter and
                    // Param2 is ignored; ExecuteAction uses the sample directly as seconds.
                    this.MathDistribution = new Exponential(1.0 / this.Param1);
                    break;
                case DistributionType.Gaussian:
                    // Param2 is passed as the second Normal parameter, so a negative Param2 makes
                    // the constructor throw.
                    this.MathDistribution = new Normal(this.Param1, this.Param2);
                    break;
                case DistributionType.Uniform:
                    // Bounds are Param1 - Param2 and Param1 + Param2, e.g. 12.5 and 2.5 give [10,
                    // 15]. A negative Param2 reverses the bounds and the constructor throws;
                    // Param1 below Param2 allows negative samples.
                    this.MathDistribution = new ContinuousUniform(this.Param1 - this.Param2, this.Param1 + this.Param2);
                    break;
                case DistributionType.Poisson:
                    // Poisson draws are whole numbers, so delays come in whole seconds.
                    this.MathDistribution = new Poisson(this.Param1);
                    break;
                // Constant needs no distribution object; MathDistribution stays null and the null
                // check below skips the random source.
                case DistributionType.Constant:
                    break;
                default:
                    throw new NotImplementedException($"Timerdelay distribution type {this.Distribution} not yet implemented");
            }

            if (randomSource != null && this.MathDistribution != null)
            {
                this.MathDistribution.RandomSource = randomSource;
            }
        }

        #endregion

        #region Execute action

        /// <summary>
        /// Asnychronous execution of scenario item.
        /// </summary>
        /// <exception cref="NotImplementedException">In case distribution not yet implemented.</exception>
        /// <returns>async task</returns>
        public override async Task ExecuteAction(int itemNumber)
        {
            // calculate delay
            TimeSpan delay;
            // Every branch except Constant casts MathDistribution, so SetState must have run with
            // the same Distribution or the cast fails.
            switch (this.Distribution)
            {
                case DistributionType.Constant:
                    delay = TimeSpan.FromSeconds(this.Param1);
                    break;
                case DistributionType.Exponential:
                    delay = TimeSpan.FromSeconds(((Exponential)this.MathDistribution).Sample());
                    break;
                case DistributionType.Gaussian:
                    delay = TimeSpan.FromSeconds(((Normal)this.MathDistribution).Sample());
                    break;
                case DistributionType.Uniform:
                    delay = TimeSpan.FromSeconds(((ContinuousUniform)this.MathDistribution).Sample());
                    break;
                case DistributionType.Poisson:
                    delay = TimeSpan.FromSeconds(((Poisson)this.MathDistribution).Sample());
                    break;
                default:
                    throw new NotImplementedException($"Timerdelay distribution type {this.Distribution} not yet implemented");
            }

            // Start action and get an id to the action
            var actionId = DoNotifyStartAction(itemNumber);

            // handle infinite delay
            var waitTime = delay;
            // A negative sample, possible from Gaussian or a uniform range that goes below zero,
            // would make Task.Delay throw, so it does not wait. A negative Constant becomes -1 ms,
            // which Task.Delay treats as waiting forever; only the CancellationToken ends the wait.
            if (delay.TotalMilliseconds < 0 && this.Distribution != DistributionType.Constant)
            {
                waitTime = TimeSpan.Zero;
            }
            else if (delay.TotalMilliseconds < 0)
            {
                ScenarioLogger.LogError(this.State, "Infinite think time used, consider replacing with MessageLoop action to avoid socket timeout", ScenarioLogger.ErrorLevel.WARNING, this.Action, actionId);
                waitTime = TimeSpan.FromMilliseconds(-1); // infinite wait
            }

            // add async operation
            this.State.EnqueueTask(Task.Delay(waitTime, this.State.CancellationToken));
            await this.State.WaitAll();

            // test if async was cancelled by CancellationToken
            var result = string.Empty;
            // A cancellation is reported as a result string rather than an exception.
            if (this.State.CancellationToken.IsCancellationRequested)
            {
                result = "Cancelled";
            }

            // The reported time is the sampled delay, not the elapsed time, so an infinite or
            // cancelled wait still reports the drawn value.
            DoNotify("End", actionId, string.Empty, string.Empty, result, responseTime: delay.TotalMilliseconds, itemNumber: itemNumber);
        }

        #endregion
    }
}
