using System;
using System.Threading;
using TELLERA.Clouds.Engine.Core.Classes;
using TELLERA.Clouds.Engine.Core.Exceptions;
using TELLERA.Clouds.Engine.Core.Interfaces;
using TELLERA.Clouds.Engine.Properties;

namespace TELLERA.Clouds.Engine.Core.Helpers
{
    /// <summary>
    /// Cloud session helper.
    /// </summary>
    public static class CloudSessionHelper
    {
        /// <summary>
        /// Execute action in session. If session is not connected, the method connects and disconnects by itself.
        /// </summary>
        /// <typeparam name="T">Type of result</typeparam>
        /// <param name="action">The action for executing</param>
        /// <param name="session">Current session</param>
        /// <param name="logger">Logger</param>
        /// <param name="checkBreak">Check break before attempts</param>
        /// <param name="attempts">Attempts in ms. An exception generates for negative value.</param>
        /// <returns>Action result</returns>
        public static T ExecuteInSession<T>(Func<T> action, ICloudSession session, ICloudLogger logger, Func<bool> checkBreak, int[] attempts = null)
        {
            // An already connected session is used as is: no retries, and the caller stays
            // responsible for disconnecting.
            if (session.IsConnected) return action.Invoke();

            // If the connect attempt fails, the default of T is returned instead of an exception.
            if (!session.Connect())
                return default(T);

            try
            {
                return DoInAttempt(action, logger, checkBreak, attempts);
            }
            finally
            {
                // Only a session opened here is closed here, even when the action throws.
                if (session.IsConnected)
                    session.Disconnect();
            }
        }

        /// <summary>
        /// Execute action in session. If session is not connected, the method connects and disconnects by itself.
        /// </summary>
        /// <param name="action">The action for executing</param>
        /// <param name="session">Current session</param>
        /// <param name="logger">Logger</param>
        /// <param name="checkBreak">Check break before attempts</param>
        /// <param name="attempts">Attempts in ms. An exception generates for negative value.</param>
        /// <returns>Action result</returns>
        public static void ExecuteInSession(Action action, ICloudSession session, ICloudLogger logger, Func<bool> checkBreak, int[] attempts = null)
        {
            ExecuteInSession(() =>
            {
                action.Invoke();
                return true;
            }, session, logger, checkBreak, attempts);
        }

        /// <summary>
        /// Execute action in attempts
        /// </summary>
        /// <typeparam name="T">Type of action result</typeparam>
        /// <param name="action">The action for executing</param>
        /// <param name="logger">Logger</param>
        /// <param name="attempts">Attempts in ms. An exception generates for negative value.</param>
        /// <param name="checkBreak">Check break need before executing the action once more</param>
        /// <param name="onAttempt">Action done before attempt</param>
        /// <returns></returns>
        public static T DoInAttempt<T>(Func<T> action, ICloudLogger logger, Func<bool> checkBreak, int[] attempts, Action<Exception> onAttempt = null)
        {
            try
            {
                // With no attempts given, the single-entry OneAttempt set is used. Each entry is
                // the delay in ms before the next try.
                var attemptsParam = attempts ?? CloudConsts.OneAttempt;
                var i = 0;
                foreach (var attempt in attemptsParam)
                {
                    i++;
                    try
                    {
                        return action.Invoke();
                    }
                    catch (AccessDeniedCloudException)
                    {
                        // Access denied is never retried. It bypasses logging and onAttempt.
                        throw;
                    }
                    catch (Exception ex)
                    {
                        // A lone terminator entry means a single try. The failure is wrapped as a
                        // CloudException without a warning or onAttempt.
                        if (attemptsParam.Length == 1 && attemptsParam[0] == CloudConsts.AttemptTerminator)
                            throw CloudSessionHelper.ExceptionToCloudException(ex);

                        onAttempt?.Invoke(ex);

                        logger.Warning(String.Format(Resources.CloudConnectionHelper_DoInAttempt_Attempt__0___failed,
                            i, ExceptionToMessage(ex)));

                        // A terminator inside a longer list ends the retries. The exception is
                        // raised after onAttempt has run and the warning is logged.
                        if (attempt == CloudConsts.AttemptTerminator)
                            throw new NoMoreAttemptCloudException(ExceptionToMessage(ex), ex);

                        // A CloudException with CanAttempt false is rethrown unchanged, after it
                        // has been logged.
                        if (ex is CloudException exx && !exx.CanAttempt)
                            throw;
                    }

                    // checkBreak runs only after a failed try, before waiting, so an abort never
                    // interrupts a sleep.
                    if (checkBreak.Invoke())
                    {
                        logger.Warning(Resources.Next_attempt_aborted);
                        throw new AbortCloudException();
                    }

                    logger.Info(String.Format(
                        Resources.CloudConnectionHelper_DoInAttempts_Attempt__0___Try_again_after__1__ms___,
                        i, attempt));

                    // Negative delays other than the terminator throw from Thread.Sleep. That
                    // exception is then wrapped as UnknownCloudException.
                    Thread.Sleep(attempt);
                }
            }
            catch (AccessDeniedCloudException)
            {
                throw;
            }
            catch (CloudException)
            {
                // Cloud exceptions pass through unchanged. Any other exception becomes
                // UnknownCloudException, which cannot be retried.
                throw;
            }
            catch (Exception ex)
            {
                throw new UnknownCloudException(ex);
            }

            // This is reached only when every listed delay has been used up without a terminator,
            // or when the list is empty. It returns the default of T, not an exception.
            return default(T);
        }

        /// <summary>
        /// Execute action in attempts
        /// </summary>
        /// <param name="action">The action for executing</param>
        /// <param name="logger">Logger</param>
        /// <param name="attempts">Attempts in ms. An exception generates for negative value.</param>
        /// <param name="checkBreak">Check break</param>
        /// <param name="onAttempt">Action done before attempt</param>
        public static void DoInAttempt(Action action, ICloudLogger logger, Func<bool> checkBreak, int[] attempts, Action<Exception> onAttempt = null)
        {
            DoInAttempt(() =>
            {
                action.Invoke();
                return true;
            }, logger, checkBreak, attempts, onAttempt);
        }

        /// <summary>
        /// The message includes the whole inner exception chain, one message per line.
        /// </summary>
        public static CloudException ExceptionToCloudException(Exception ex)
        {
            return new CloudException(ExceptionToMessage(ex), ex);
        }

        private static string ExceptionToMessage(Exception ex)
        {
            var message = ex.Message;
            if (ex.InnerException != null)
                message += Environment.NewLine + GetInnerExceptionMessage(ex);

            return message;
        }

        private static string GetInnerExceptionMessage(Exception ex)
        {
            // Recurses down the chain, so "A" with inner "B" with inner "C" gives "B" + newline +
            // "C".
            if (ex?.InnerException == null)
                return String.Empty;

            var message = ex.InnerException.Message;
            if (ex.InnerException.InnerException != null)
                message += Environment.NewLine + GetInnerExceptionMessage(ex.InnerException);

            return message;
        }
    }
}
