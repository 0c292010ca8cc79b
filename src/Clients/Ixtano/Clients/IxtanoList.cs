/*
 * Fetches a JSON array from an Ixtano address with a Bearer token and deserialises it into a list.
 * A blank address, a failed request and unparseable text all yield a new empty list, so callers
 * cannot tell an empty answer from a failure.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Clients.Common;
using Newtonsoft.Json;
using Serilog;

namespace Clients.Ixtano.Clients
{
    /// <summary>GET of a JSON array with a Bearer token; an empty list on any failure (logged).</summary>
    internal static class IxtanoList
    {
        public static List<T> Get<T>(ILogger logger, string url, string token)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                logger.Error("Ixtano: адрес не задан");
                return new List<T>();
            }
            var text = Http.Send(logger, HttpMethod.Get, url, null, ("Authorization", "Bearer " + token));
            try
            {
                // The JSON literal null deserialises to null, which the ?? also turns into an
                // empty list.
                return (text == null ? null : JsonConvert.DeserializeObject<List<T>>(text)) ?? new List<T>();
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Ixtano {Url}: неожиданный ответ {Body}", url, text);
                return new List<T>();
            }
        }
    }
}
