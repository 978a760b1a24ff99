/*
 * Overrides the GraphService send so that, while createTaske is false, requests to a planner tasks
 * URL return the fixed text "task created" without being sent, and all other requests go to the
 * base implementation.
 */
using Microsoft.Graph;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace RaldeTro
{
    public class ErrorTestService : GraphService
    {
        private int commentsCount;
        private int taskCount;
        private bool addUserTest;
        private bool getPlansTest;
        private bool getPlanDetailsTest;
        private bool getBucketsTest;
        private bool getTaskDetailsTest;
        private bool createTaske;
        private bool meTest;
        private bool memberTest;
        private bool groupTest;
        public override async Task<string> SendAsync(int rec = 0)
        {
            // Any URL containing this path segment matches.
            if(_url.Contains("/planner/tasks/") && !createTaske)
            {
                return "task created";
            }
            return await base.SendAsync();
        }
    }
}
