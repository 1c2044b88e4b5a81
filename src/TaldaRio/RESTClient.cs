/*
 * Sends authenticated REST calls to the game host's "/api" path through the shared HTTPClient
 * singleton. Each call needs a non-empty token from the game controller's client. Without one it
 * logs, passes "EMPTY_TOKEN" to the error callback and sends nothing. Put and Delete are sent as
 * POST with an X-HTTP-Method-Override header.
 */
using System.Text;
using System.Collections.Generic;

using UnityEngine;


using TaldaRio.Extensions;

namespace TaldaRio
{
	public class RESTClient : PersistentSingleton<RESTClient,HideInHierarchy>
	{
        private HTTPClient client
        {
            get
            {
                // The singleton is looked up on every access instead of being cached.
                return PersistentSingleton<HTTPClient, HideInHierarchy>.Instance;
            }
        }

	    private string GetApiUrl(string extraUrl)
	    {
	        StringBuilder builder=new StringBuilder();
	        // No separator is added. If GameHost is H and extraUrl is "/users", the result is
	        // H/api/users, so extraUrl must supply its own leading slash.
	        builder.Append(PersistentSingleton<GameController,ShowInHierarchyNoSpawn>.Instance.GameHost);
	        builder.Append("/api");
	        builder.Append(extraUrl);

	        return builder.ToString();
	    }

        private string GetPSToken()
        {
            // The token is read again on each request, so a token that changes on the client is
            // used by the next call.
            return PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Client.TalsavikToken;
        }

		public virtual void Get(string extraUrl,HTTPClient.RequestSuccess success,HTTPClient.RequestError error)
		{
		    Get(extraUrl, new Dictionary<string, string>(), success, error);
		}

        /// <summary>
        /// The token is added to extraParams itself, so the caller's dictionary is changed. If it
        /// already holds "talsavikToken", Dictionary.Add throws ArgumentException.
        /// </summary>
        public virtual void Get(string extraUrl, Dictionary<string, string> extraParams, HTTPClient.RequestSuccess success, HTTPClient.RequestError error)
        {
            string token = GetPSToken();

            if (string.IsNullOrEmpty(token))
            {
                Debug.LogError("EMPTY TOKEN");
                // The error callback is optional, and the return means no request goes out.
                if (error != null) error("EMPTY_TOKEN");
                return;
            }
            
            Dictionary<string, string> headers = new Dictionary<string, string> {{"Accept", "application/json;charset=utf-8"}};
            extraParams.Add("talsavikToken", token);
            string url = GetApiUrl(extraUrl);
            client.Get(url,extraParams,success,error,30.0F,headers);
        }
        
        public virtual void Post(string extraUrl, HTTPClient.RequestSuccess success, HTTPClient.RequestError error)
        {
            var header = new Dictionary<string, string>();
            // One empty dictionary serves as both header and extraParams, so Post adds the token
            // and the Accept entry to the same object.
            Post(extraUrl, header, header, success, error);
        }

		/// <summary>
		/// A null header or null extraParams is replaced with an empty dictionary. A non-null one
		/// is changed in place, and adding a key it already has, "talsavikToken" or "Accept",
		/// throws.
		/// </summary>
		public virtual void Post(string extraUrl,Dictionary<string,string> header,Dictionary<string,string> extraParams,HTTPClient.RequestSuccess success,HTTPClient.RequestError error)
		{
		    string token = GetPSToken();

		    if (string.IsNullOrEmpty(token))
		    {
		        Debug.LogError("EMPTY TOKEN");
		        if (error != null) error("EMPTY_TOKEN");
		        return;
		    }

		    // The null replacement comes after the token check, so a missing token returns before
		    // any dictionary is touched.
		    if (extraParams == null)
		    {
		        extraParams = new Dictionary<string, string>();
		    }
            
		    extraParams.Add("talsavikToken", token);

		    if (header == null)
		    {
                header = new Dictionary<string, string>();
            }

            header.Add("Accept", "application/json;charset=utf-8");

            string url = GetApiUrl(extraUrl);
            client.Post(url,success,error,"\0",header,extraParams,60.0F);
        }

        public virtual void Put(string extraUrl, HTTPClient.RequestSuccess success, HTTPClient.RequestError error)
        {
            var headers = new Dictionary<string, string>();
            Put(extraUrl, headers, headers, success, error);
        }
        
		public virtual void Put(string extraUrl,Dictionary<string,string> headers,Dictionary<string,string> extraParams,HTTPClient.RequestSuccess success,HTTPClient.RequestError error)
		{
			// headers must be non-null here, because it is used before Post's null replacement.
			// Post then adds Accept to this same dictionary.
			headers.Add("X-HTTP-Method-Override","PUT");
			Post(extraUrl,headers,extraParams,success,error);
		}

        public virtual void Delete(string extraUrl, HTTPClient.RequestSuccess success, HTTPClient.RequestError error)
        {
            var headers = new Dictionary<string, string>();
            Delete(extraUrl, headers, headers, success, error);
        }
        
		public virtual void Delete(string extraUrl,Dictionary<string,string> headers,Dictionary<string,string> extraParams,HTTPClient.RequestSuccess success,HTTPClient.RequestError error)
		{
			// This works like Put, with the same non-null requirement on headers.
			headers.Add("X-HTTP-Method-Override","DELETE");
			Post(extraUrl,headers,extraParams,success,error);
		}
	}
}
