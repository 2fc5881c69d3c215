/*
 * Sends GET or POST requests to one fixed script endpoint, passing the path and a JSON object of
 * variables as URL query parameters. InitURL builds the URL lazily at subscription, and Get and
 * Post chain the WWW request onto it.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

namespace GalriVo.Utility
{
    public class SGAPI
    {

        public static IObservable<WWW> Get(string path, Dictionary<string, string> paramVars=null)
        {
            return
                InitURL(path, paramVars).
                    SelectMany(url => { return ObservableWWW.GetWWW(url); });
        }

        public static IObservable<WWW> Post(string path, Dictionary<string, string> paramVars=null)
        {
            return 
                InitURL(path,paramVars).
                    SelectMany(url => {
                        // The form is empty, so a POST also carries its data only in the query
                        // string.
                        return ObservableWWW.PostWWW(url, new WWWForm());
                    });
        }

        protected static IObservable<string> InitURL(string path, Dictionary<string, string> paramVars)
        {
            return Observable.ReturnUnit().
                    Select(_ =>
                    {
                        // A null dictionary is replaced by an empty one and serializes as '{}'.
                        if (paramVars == null) paramVars = new Dictionary<string, string>();

                        string jsonString = JsonConvert.SerializeObject(paramVars);

                        // Both values are URL-escaped. vars holds the JSON, e.g. {"id":"3"}.
                        string fullURL = "https://script.google.com/macros/s/YOUR_SCRIPT_ID/exec" +
                            "?path=" + WWW.EscapeURL(path) + "&vars=" + WWW.EscapeURL(jsonString);

                        return fullURL;

                    });
        }


    }
}
