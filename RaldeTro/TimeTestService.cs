/*
 * Wraps each send in a delay: task URLs other than details wait up to three minutes at random, and
 * plan URLs one second.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace RaldeTro
{
    public class TimeTestService : GraphService
    {

        public override Task<string> SendAsync(int rec = 0)
        {
            var rng = new Random();
            // The value lies from 0 to 179,999 milliseconds. A URL containing both words gets both
            // delays.
            int Ran = rng.Next(180000);
            if(_url.Contains("tasks") && !_url.Contains("details"))
            {
                Thread.Sleep(Ran);
            }
            if (_url.Contains("plans") && !_url.Contains("details"))
            {
                Thread.Sleep(1000);
            }
            return base.SendAsync(rec);
        }
    }
}
