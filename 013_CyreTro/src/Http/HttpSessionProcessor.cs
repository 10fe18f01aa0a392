/*
 * Drives one TCP connection through a sequence of HTTP requests. Each parsed request gets a
 * response chained to the previous one, so responses go out in request order even though the next
 * request is parsed as soon as the current body has been consumed. The session ends, through the
 * callback, when parsing yields no request; after the first request it first waits until the last
 * response has finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using CyreTro.Tcp;

using System.Diagnostics.CodeAnalysis;

namespace CyreTro.Http
{
    internal class HttpSessionProcessor
    {
        private readonly ITcpStream iStream;
        private readonly IHttpSessionHandler iHandler;
        private readonly Dictionary<int, string> iReasonPhrases;
        private readonly Action iCallback;
        private readonly HttpRxParser iParser;
        private IHttpTxHandler iResponse;

        public HttpSessionProcessor(ITcpStream aStream, IHttpSessionHandler aHandler, Dictionary<int, string> aReasonPhrases, Action aCallback)
        {
            iStream = aStream;
            iHandler = aHandler;
            iReasonPhrases = aReasonPhrases;
            iCallback = aCallback;

            iParser = new HttpRxParser(aStream);
            iParser.Read(HandleFirstRequest);
        }

        private void HandleFirstRequest(IHttpRx aRequest)
        {
            if (aRequest == null)
            {
                // No valid first request means no responses exist, so the session ends at once.
                iCallback();
            }
            else
            {
                ProcesssRequest(aRequest);
            }
        }

        private void HandleRequest(IHttpRx aRequest)
        {
            if (aRequest == null)
            {
                // Waits for the last response, which in turn waits for every earlier one, before
                // ending the session.
                iResponse.Join(iCallback);
            }
            else
            {
                ProcesssRequest(aRequest);
            }
        }

        private void ProcesssRequest(IHttpRx aRequest)
        {
            var response = new HttpTxHandler(iReasonPhrases, aRequest, iStream, iResponse);
            iResponse = response;

            var http10 = aRequest.Protocol == "HTTP/1.0";
            string[] values;
            // Header values keep the space after the colon, hence the Trim; the match is
            // case-sensitive, so "Close" does not count.
            var connections = (aRequest.Headers.TryGetValue("Connection", out values)
                && (values != null)
                && (values.Any(x => x.Trim() == "close")));

            var shouldClose = (http10 || connections);
            // Runs once the request body is fully read or drained, which is the earliest point at
            // which the next request line can be parsed.
            aRequest.Join(() =>
            {
                if (shouldClose)
                {
                    HandleRequest(null);
                }
                else
                {
                    iParser.Read(HandleRequest);
                }
            });

            // The completion action closes the request body, draining unread bytes, and then the
            // response, which writes its headers if the handler never did.
            iHandler.Process(aRequest, response, iStream.CancellationToken, () => 
            {
                aRequest.Stream.Close();
                response.Stream.Close();
            });
        }
    }
}
