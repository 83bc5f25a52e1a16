/*
 * Sends one job order's JSON payload to the server through the wrapper component, making up to
 * three attempts and keeping a per-file record of which failure kinds have occurred.
 * SendDataToCSSServer takes the stored record for the current file name, checks connectivity, runs
 * the blocking send on a thread-pool task and then inspects the error code and the response. Each
 * failure kind is logged only when its flag is first set for that file name, and the static
 * dictionary holding the records is shared by every instance.
 */
using System;
using System.Threading.Tasks;
using CSSWrapper;
using Torlalor.INSITE.MessageLogger;
using Torlalor.INSITE.MessageLogger.ApplicationMessageLogger;
using System.Collections.Generic;

namespace InsiteCssService.Helper
{
    /// <summary>
    /// Sends data to CSS server using CSSWrapper component
    /// </summary>
    public class CssRequestHandler
    {
        /// <summary>
        /// Reused for every attempt; the response is read from this same instance right after its
        /// send returns success.
        /// </summary>
        private CSSWrapperClass _cssServerCommHelper;

        /// <summary>
        /// Gets or sets the CSS package failure dictionary.
        /// </summary>
        /// <value>
        /// The CSS package failure dictionary.
        /// </value>
        public static Dictionary<string, CSSPackageFailureStatus> CSSPackageFailureDictionary
        {
            get { return cssPackageFailureDict; }
            set { cssPackageFailureDict = value; }
        }

        private ActivityLogger logger = new ActivityLogger();
        public CssRequestHandler()
        {
            _cssServerCommHelper = new CSSWrapperClass();
        }

        /// <summary>
        /// Sends the data to CSS server.
        /// </summary>
        /// <param name="cssJobOrderId">The CSS job order identifier.</param>
        /// <param name="jsonData">The json data.</param>
        /// <returns></returns>
        public async Task<bool> SendDataToCSSServer(string cssJobOrderId, string jsonData)
        {
            // Starting from the stored record keeps flags set by earlier calls, so their messages
            // are not logged again.
            CSSPackageFailureStatus cssFailurePackage = GetCSSPackageStatus();
            // Records are keyed by the file name CssRequestManager exposes at call time, not by
            // the job order id.
            string cssFileName = CssRequestManager.CSSFileName;
            bool dataSentSuccessfully = false;
            // With three attempts and a 30000 ms wait after each of the first two, a call that
            // never succeeds lasts at least 60 seconds.
            for (int nRetryCount = 0; nRetryCount < Constants.RetryCount; nRetryCount++)
            {
                try
                {
                    int description;
                    if (InternetConnectionHelper.GetInternetConnectionState(out description, 0))
                    {
                        // The synchronous wrapper call runs on Task.Run so the caller is not
                        // blocked; its integer result is cast to ErrorCode.
                        ErrorCode errCode = (ErrorCode)await Task.Run(() => _cssServerCommHelper.SendDataToCSSServer(cssJobOrderId, jsonData));
                        if (errCode == ErrorCode.ErrorSuccess)
                        {
                            CSSResponseData responseData = _cssServerCommHelper.GetServerResponse();
                            if (responseData != null)
                            {
                                // Any status other than the exact, case-sensitive string OK counts
                                // as rejected and is retried.
                                if (responseData.Status != "OK")
                                {
                                    // The condition reduces to: no record for this file name yet,
                                    // or its ResponseStatusNotOk flag still false.
                                    if (!(cssPackageFailureDict.Count > 0 &&
                                        cssPackageFailureDict.ContainsKey(cssFileName) && (!cssPackageFailureDict.ContainsKey(cssFileName) || cssPackageFailureDict[cssFileName].ResponseStatusNotOk)))
                                    {
                                        logger.LogCssService("InsiteGuidanzService - Received error response from Guidanz Server for JobOrder Id " + cssJobOrderId + ". Error Code:" + responseData.Error_Code + " Error Desc:" + responseData.Error_Description);
                                        cssFailurePackage.ResponseStatusNotOk = true;
                                    }                                    
                                }
                                else
                                {
                                    dataSentSuccessfully = true;
                                    // Setting the counter to RetryCount ends the loop after this
                                    // pass and skips the delay, since 3 is not below 2.
                                    nRetryCount = Constants.RetryCount;
                                }
                            }
                            else
                            {
                                if (cssPackageFailureDict.Count == 0 ||
                                        !cssPackageFailureDict.ContainsKey(cssFileName) ||
                                        (cssPackageFailureDict.ContainsKey(cssFileName) &&
                                        !cssPackageFailureDict[cssFileName].ResponseStatusNull))
                                {
                                    logger.LogCssService("InsiteGuidanzService::SendDataToCSSServer - Unable to process response from Guidanz Server for JobOrder Id " + cssJobOrderId);
                                    cssFailurePackage.ResponseStatusNull = true;
                                }

                            }
                        }
                        else if (errCode == ErrorCode.ErrorSendingAck)
                        {
                            // ErrorSendingAck equals ErrorSendingData (3), so this branch handles
                            // both codes.
                            if (cssPackageFailureDict.Count == 0 ||
                                        !cssPackageFailureDict.ContainsKey(cssFileName) ||
                                        (cssPackageFailureDict.ContainsKey(cssFileName) &&
                                        !cssPackageFailureDict[cssFileName].ErrorSendingData))
                            {
                                logger.LogCssService("InsiteGuidanzService - Failed to send data to Guidanz Server for JobOrder Id " + cssJobOrderId + ". No response from Guidanz server.");
                                cssFailurePackage.ErrorSendingData = true;
                            }
                        }
                        else if (errCode == ErrorCode.ErrorRetrievingAuthToken)
                        {
                            if (cssPackageFailureDict.Count == 0 ||
                                        !cssPackageFailureDict.ContainsKey(cssFileName) ||
                                        (cssPackageFailureDict.ContainsKey(cssFileName) &&
                                        !cssPackageFailureDict[cssFileName].ErrorRetrievingAuthToken))
                            {
                                logger.LogCssService("InsiteGuidanzService - Unable to send data to Guidanz Server for Guidanz JobOrder Id " + cssJobOrderId + ". Unable to get the authentication token from Guidanz Server");
                                cssFailurePackage.ErrorRetrievingAuthToken = true;
                            }
                        }
                    }
                    else
                    {
                        // Without a connection the wrapper is not called, but the attempt still
                        // uses up a retry.
                        if (cssPackageFailureDict.Count == 0 ||
                                        !cssPackageFailureDict.ContainsKey(cssFileName) ||
                                        (cssPackageFailureDict.ContainsKey(cssFileName) &&
                                        !cssPackageFailureDict[cssFileName].NoInternetConnection))
                        {
                            logger.LogCssService("InsiteGuidanzService - Failed to send data to Guidanz Server for JobOrder Id " + cssJobOrderId + ". No Internet connection");
                            cssFailurePackage.NoInternetConnection = true;
                        }
                    }

                    // Codes with no branch above, such as ErrorLoadingConfigInfo, log and flag
                    // nothing yet still wait and retry.
                    if (nRetryCount < Constants.RetryCount - 1)
                    {
                        await Task.Delay(Constants.CSSRequestDelayTime);
                    }

                }
                catch (Exception ex)
                {
                    // An exception skips the delay, so the next attempt starts at once, and it
                    // sets no flag.
                    MessageLogger.LogMessage(MessageType.Error, "InsiteGuidanzService Debug::SendDataToCSSServer - Sending data To Guidanz Server for JobOrder Id " + cssJobOrderId + " Failed. " + ex.Message);
                }
                // Each failed attempt stores the record under the file name, which lets the checks
                // above see its flags. Example starting with no record and no connection on all
                // three tries: attempt 1 logs and sets NoInternetConnection, then attempts 2 and 3
                // find the flag and log nothing.
                if (!dataSentSuccessfully)
                {
                    if (!cssPackageFailureDict.ContainsKey(cssFileName))
                    {
                        cssPackageFailureDict.Add(cssFileName, cssFailurePackage);
                    }
                    else
                    {
                        cssPackageFailureDict[cssFileName] = cssFailurePackage;
                    }
                }
            }

            // True only if some attempt got status OK.
            return dataSentSuccessfully;
        }

        /// <summary>
        /// Gets the CSS package status.
        /// </summary>
        /// <returns></returns>
        private CSSPackageFailureStatus GetCSSPackageStatus()
        {
            CSSPackageFailureStatus retVal;
            string cssFileName = CssRequestManager.CSSFileName;
            // Returns the stored record, or a new one with default flags when the file name has
            // none; SendDataToCSSServer stores it back after a failed attempt.
            if (cssPackageFailureDict.Count > 0 && cssPackageFailureDict.ContainsKey(cssFileName))
            {
                retVal = cssPackageFailureDict[cssFileName];
            }
            else
            {
                retVal = new CSSPackageFailureStatus();
            }
            return retVal;
        }
        /// <summary>
        /// Static, so records outlive handler instances and persist across calls.
        /// </summary>
        private static Dictionary<string, CSSPackageFailureStatus> cssPackageFailureDict = new Dictionary<string, CSSPackageFailureStatus>();
    }
}
