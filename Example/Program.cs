/*
 * Takes exactly seven command-line arguments (app id, tenant, client secret, sender, recipient,
 * subject, body), sets up a GraphService with the app's client credentials, and sends one
 * plain-text mail. It logs the outcome. The exit code is 2 for a wrong argument count, 1 when
 * sending throws, and 0 on success.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using LoggerLibrary;
using RaldeTro;
using RaldeTro.Data;

namespace Example
{
    /// <summary>
    /// Sends one mail as a user of the tenant through the app's own credentials.
    /// </summary>
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            var logger = new Logger().Instance;
            if (args.Length != 7)
            {
                logger.WriteToLog(EventLogEntryType.Error, "Usage: Example APP_ID TENANT SECRET SENDER RECIPIENT SUBJECT BODY");
                return 2;
            }

            var service = new GraphService();
            service.InitAzureApp(new AzureApplication
            {
                ApplicationIds = new ApplicationIds { AppId = args[0], Tenant = args[1] },
                ApplicationKey = new ApplicationKey { secretText = args[2] }
            });
            service.InitApplicationClient();
            service.ApplicationClient();
            try
            {
                // The call takes subject, body, body type, sender and recipient in that order,
                // which is not the order of the command line. Hence args[5] and args[6] come
                // first.
                await service.SendEmailAnyUserWithAliasAsync(args[5], args[6], "text", args[3], args[4]);
            }
            catch (Exception ex)
            {
                logger.WriteToLog(EventLogEntryType.Error, "{0}", ex.Message);
                return 1;
            }
            logger.WriteToLog(EventLogEntryType.Information, "Sent \"{0}\" from {1} to {2}.", args[5], args[3], args[4]);
            return 0;
        }
    }
}
