/*
 * Lazily creates a hidden Unity game object carrying this component, plus an Android-backed
 * ITrialpayIntegration that is told that object's name and the TrialpayMessage method so native
 * code can send messages back. openOfferwall forwards through that single shared instance, and
 * incoming messages keep the static isWallOpen flag current.
 */
using System;
using UnityEngine;


public class TrialpayIntegration : MonoBehaviour
{
		//----------------------------------------------------------
		// private variables
		//----------------------------------------------------------
		private static ITrialpayIntegration instance;
		private static GameObject tp_go;
		public static bool isWallOpen = false;
 
	
		public static ITrialpayIntegration getInstance()
		{
			
			// Unity's implicit bool check is also false for a destroyed object, so the object is
			// rebuilt under the same name the instance already targets.
			if (!tp_go)
			{
				tp_go = new GameObject("trialpay_provider");	
				// must be attached to a game object
				tp_go.AddComponent<TrialpayIntegration>();
			}
            
   			if (instance == null)
                {
                   		instance = new AndroidTrialpayIntegration();
						if (instance != null){
							instance.registerUnitySendMessage(tp_go.name, "TrialpayMessage");
						}
                }	
			return instance;	
		}
		
		public static void openOfferwall(String vic, String sid)
		{
			ITrialpayIntegration inst = getInstance();
			inst.openOfferwall(vic, sid);
		}
		
        void TrialpayMessage(string message)
		{
			switch(message){
				case "offerwall_open":
					Debug.Log(":TRIALPAY: offerwall_open");
					// Only the open and close messages change this flag; balance updates and
					// unknown messages leave it as it was.
					isWallOpen = true;
					break;
				case "offerwall_close":
					Debug.Log(":TRIALPAY: offerwall_close");
					isWallOpen = false;
					break;
				case "balance_update":
					Debug.Log(":TRIALPAY: balance_update");
					break;
				default:
					break;
			}
		}
}
