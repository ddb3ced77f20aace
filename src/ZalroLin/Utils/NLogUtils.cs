/*
 * Turns on one log level for each NLog rule whose first target name matches a regular expression,
 * changing the active configuration in place.
 */
using System.Collections.Generic;
using NLog;
using NLog.Config;

namespace ZalroLin.Utils
{
    public class NLogUtils
    {
        public static void setLogLevel(LogLevel logLevel, string regex)
        {
            IList<LoggingRule> loggingRules = LogManager.Configuration.LoggingRules;
            var reg = new System.Text.RegularExpressions.Regex(regex);
           
                foreach (NLog.Config.LoggingRule rule in loggingRules)
                {
                    // The pattern is not anchored, so it can match anywhere in the target name.
                    // Levels that are already enabled stay enabled, and no level is ever switched
                    // off.
                    if (reg.IsMatch(rule.Targets[0].Name))
                    {
                        if (!rule.IsLoggingEnabledForLevel(logLevel))
                        {
                            rule.EnableLoggingForLevel(logLevel);
                        }
                    }

                }
            
        }
    }
}
