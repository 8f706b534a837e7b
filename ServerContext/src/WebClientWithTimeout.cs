/*
 * Subclasses WebClient so that each request it creates gets a 300000 ms (five-minute) timeout
 * instead of the default.
 */
using log4net;
using LogManager = log4net.LogManager;
using Newtonsoft.Json;
using System.Net;
using Newtonsoft.Json.Linq;
using System;
using Utilities;

namespace ServerContext
{
    public class WebClientWithTimeout : WebClient
    {

        protected override WebRequest GetWebRequest(Uri address)
        {
            var result = base.GetWebRequest(address);
            result.Timeout = 300000;
            return result;
        }
    }
}
