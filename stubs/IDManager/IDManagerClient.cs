// Stand-in for the ID Manager service and its WCF client (IDManager.Proxy, .DataContracts, .ServiceImplementation),
// another product that is not here. Counters live in memory in this process; a counter exists once
// DefineCounter has set it up, as the service's own set-up would.
using System;
using System.Collections.Generic;
using System.ServiceModel;
using IDManager.DataContracts;
using IDManager.ServiceImplementation;

namespace IDManager.DataContracts
{
    public class NameValuePair
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}

namespace IDManager.ServiceImplementation
{
    /// <summary>The fault detail for a counter the service does not hold.</summary>
    public class CounterDoesntExistException
    {
    }
}

namespace IDManager.Proxy
{
    public class IDManagerClient : IDisposable
    {
        private static readonly Dictionary<string, long> _counters = new Dictionary<string, long>();

        /// <summary>Defines a counter (or sets it back) so that its next id is firstValue.</summary>
        public static void DefineCounter(string counter, long firstValue)
        {
            lock (_counters)
            {
                _counters[counter] = firstValue;
            }
        }

        /// <summary>Returns the counter's next id and advances the counter.</summary>
        public string GetNextID(string counter, NameValuePair[] context)
        {
            lock (_counters)
            {
                long next = NextValue(counter);
                _counters[counter] = next + 1;
                return next.ToString();
            }
        }

        /// <summary>Returns the counter's next id without advancing it.</summary>
        public string ShowNextID(string counter, NameValuePair[] context)
        {
            lock (_counters)
            {
                return NextValue(counter).ToString();
            }
        }

        private static long NextValue(string counter)
        {
            long next;
            if (!_counters.TryGetValue(counter, out next))
            {
                throw new FaultException<CounterDoesntExistException>(new CounterDoesntExistException(), "Counter doesn't exist: " + counter);
            }
            return next;
        }

        public void Dispose()
        {
        }
    }
}
