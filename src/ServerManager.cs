/*
 * Sends every call to the game's web server and turns its replies into ServerObj_Response objects.
 * Each SendMSG_ method builds a JSON command, mostly through GenerateSendJson and sometimes by
 * hand. It passes the command to SendHTTPMessage, which starts the SendWWWMessageEnum coroutine on
 * the one persistent instance. That coroutine can encrypt the payload, posts it with the stored
 * session headers, retries for up to a minute, and captures a session id. WWWResponseReceived
 * decrypts and parses the reply, shows a restart popup on failure, and otherwise hands the reply
 * to the response handler. Focus changes flush keys counted in PlayerPrefs and can restart the
 * game after long absences.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using I2.Loc;
using ServerObjects;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Paddings;


/* 
 * Server Overview: 
 * 
 * The server manager handles everything to do with sending and receiving data from the web server.
 * 
 * Sending commands:
 * - commands are serialized into JSON strings and sent using SendWWWMessage()
 * 
 * Receiving commands:
 * - all callbacks from sent commands are handled by the WWWResponseReceived() function described below
*/

public class ServerManager : MonoBehaviour
{
	#region Static Variables & Functions

	/// <summary>
	/// Backing field for Instance; it stays null until the first access creates the object.
	/// </summary>
	private static ServerManager instance = null;
	
	/// <summary>
	/// Gets the server manager instance and automatically creates one if it doesn't already exist.
	/// </summary>
	/// <value>The instance.</value>
	public static ServerManager Instance
	{
		// Builds the component on first access, so callers never need one placed in a scene; every
		// later access returns the same component.
		get
		{
			if (instance == null)
			{
				// Create a new instance within the scene.
				var gameParent = new GameObject();
				// The object is named so it can be found in the scene hierarchy.
				gameParent.name = "ServerManager";
				instance = gameParent.AddComponent<ServerManager>();
			
				// The instance is DontDestroyOn load so this object will remain in the scene when a new scene is loaded.
				DontDestroyOnLoad(instance.gameObject);
			}
			
			return instance;
		}
	}

	/// <summary>
	/// Format string for the PlayerPrefs entry that holds a batched key's pending count. {0} is the
	/// key id, so key 20 is stored under BatchedServerKey_20.
	/// </summary>
	private static readonly System.String BATCHED_SERVER_KEYS_PREFKEY = "BatchedServerKey_{0}";

	/// <summary>
	/// Key ids that are counted on the device instead of being sent one by one. SendMSG_addKey,
	/// ValidateKeyArray and SendBatchedServerKeys all check ids against this list, and
	/// SendBatchedServerKeys flushes only these ids.
	/// </summary>
	private static readonly System.Int32[] BATCHED_SERVER_KEYS = new System.Int32[] {
		20,
		21,
		22,
		24,
		26,
		27,
		601
	};

	/// <summary>
	/// Seconds a request may run, counted from its first send, before the small loading indicator
	/// appears and the call is reported to analytics as delayed.
	/// </summary>
	private static readonly float SERVER_DELAY_SHOW_LOAD_TIME = 4.0f;

    /// <summary>
    /// Read again on every use, so a change to Settings.encryptRequests applies to the next
    /// request. It decides both whether the payload is encrypted and whether the ivBase64 request
    /// header is set.
    /// </summary>
    private static Boolean useEncryption { get { return Settings.encryptRequests; } }

    /// <summary>
    /// Keeps a ServerManager that was added some other way alive across scene loads too; the
    /// Instance getter does the same for the object it creates.
    /// </summary>
    private void Awake()
    {
		// The instance is DontDestroyOn load so this object will remain in the scene when a new scene is loaded.
		DontDestroyOnLoad(this.gameObject);
	}

	#endregion
    
    #region Public Classes

    /// <summary>
    /// Holds an item id together with a quantity.
    /// </summary>
    public class AddItemObj
    {
		public int itemID;
		public int quantity;
		
		public AddItemObj(int iID, int q)
		{
			itemID = iID;
			quantity = q;
		}
	}

	/// <summary>
	/// One daily-quest progress entry. SendMSG_setDailyGoalProgress sends an array of these as the
	/// quests field, each written as an object with userQuestDailyID and progress.
	/// </summary>
	public class GoalProgressObj
	 {
		public int userQuestDailyID;
		public float progress;

		public GoalProgressObj(int userQuestDailyID, float progress)
		{
			this.userQuestDailyID = userQuestDailyID;
			this.progress = progress;
		}
	}

	#endregion
	#region Private/Protected

    /// <summary>
    /// Receives every successfully parsed response from WWWResponseReceived, together with the
    /// source label and both callbacks.
    /// </summary>
    private ServerResponseHandler m_serverResponder = new ServerResponseHandler();

	/// <summary>
	/// Headers added to every request; in practice this holds the session id taken from a response.
	/// Null and empty differ: SendWWWMessageEnum captures a new session id only while this field is
	/// null.
	/// </summary>
	public Dictionary<string, string> wwwHeaders;
	private float callTimer;
	/// <summary>
	/// Database timestamp taken the last time the app went to the background while logged in.
	/// OnServerTimeUpdated measures the time away from it once focus returns. It is null until the
	/// first such backgrounding.
	/// </summary>
	private long? m_LostFocusTimestamp = null;

	/// <summary>
	/// Json.NET converter used when parsing responses, so boolean fields may arrive either as 1/0
	/// or as true/false. When writing, it emits 1 or 0.
	/// </summary>
	public class BoolConverter : JsonConverter
	{
		public override void WriteJson(JsonWriter writer, object value,
									   JsonSerializer serializer)
		{
			// The value is cast straight to bool, which works because CanConvert limits this
			// converter to bool properties.
			writer.WriteValue((bool)value ? 1 : 0);
		}

		public override object ReadJson(JsonReader reader, Type objectType,
										object existingValue, JsonSerializer serializer)
		{
			// The token's text counts as true when it is "1" or "true" in any letter case. Every
			// other value, including 0 and false, reads as false.
			return reader.Value.ToString() == "1" || reader.Value.ToString().ToLower() == "true";
		}

		/// <summary>
		/// Applies only to properties whose declared type is bool.
		/// </summary>
		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(bool);
		}
	}

    #endregion
    #region Send Server Key Batching

    /// <summary>
    /// Sends any pending server keys that have been batched to the server.
    /// Called on app focus and sometimes before big changes to the core game state, where server key mismatches could be a problem.
    /// </summary>
    public void SendBatchedServerKeys()
    {
        // Gathers each batched key id that has a positive pending count, mapping key id to
        // quantity, for example {20: 2, 601: 1}.
        Dictionary<int, int> keys = new Dictionary<int, int>(10);

        for(int i = 0; i < BATCHED_SERVER_KEYS.Length; i++)
        {
            // Builds the same PlayerPrefs name that BatchServerKey writes to.
            string key = string.Format(BATCHED_SERVER_KEYS_PREFKEY, BATCHED_SERVER_KEYS[i]);

            // Entries that were never written default to 0 and are skipped.
            int quantity = PlayerPrefs.GetInt(key, 0);
            
            if (quantity > 0)
            {
                keys.Add(BATCHED_SERVER_KEYS[i], quantity);
                // The stored count is reset as soon as it is copied into the dictionary, so
                // counting starts again from zero for the next flush.
                PlayerPrefs.SetInt(key, 0);
            }
        }

        // Nothing is sent when no listed key has a pending count.
        if(keys.Count > 0)
        {
            SendMSG_addBatchedKeys(keys);
        }
    }

    /// <summary>
    /// Adds quantity to the stored count for key without contacting the server; the count is sent
    /// later by SendBatchedServerKeys. Example: two calls with (20, 1) leave BatchedServerKey_20 at
    /// 2, and the next flush sends {"20":2}.
    /// </summary>
    public void BatchServerKey(int key, int quantity)
    {
        // Ids of zero or less are logged and dropped. Any positive id is stored, but only ids
        // listed in BATCHED_SERVER_KEYS are ever read back and sent.
        if(key <= 0)
        {
            Debug.LogError("ServerManager.BatchServerKey: Trying to batch invalid key with id \"" + key + "\".");
            return;
        }

        string prefKey = string.Format(BATCHED_SERVER_KEYS_PREFKEY, key);

        // Read-modify-write on the stored count; quantity is added as given, with no check of its
        // sign.
        PlayerPrefs.SetInt(
            prefKey,
            PlayerPrefs.GetInt(prefKey, 0) + quantity
        );
    }

    #endregion
    #region Clear Data-RPC

	/// <summary>
	/// Handles both focus and pause notifications, because OnApplicationPause forwards here. It
	/// acts only on a real change of state.
	/// </summary>
	private void OnApplicationFocus(bool focused)
	{
        // One transition can raise both a focus event and a pause event; comparing with isFocused
        // turns the second event into a no-op.
        if (focused == isFocused)
            return;

        // The new state is recorded before the login check, so it stays correct while the player
        // is logged out.
        isFocused = focused;

        // While logged out, no timestamps are taken and no keys are flushed.
        if (!LoginManager.loggedIn)
            return;

        if (focused)
        {
            // The server clock is refreshed first. OnServerTimeUpdated runs after that refresh and
            // decides whether the time away calls for a restart.
            DBTimeHelper.UpdateTimeFromServer(OnServerTimeUpdated);
        }
        else
        {
            // Taken before the clock is marked dirty. OnServerTimeUpdated later uses this value as
            // the start of the time away.
            m_LostFocusTimestamp = DBTimeHelper.GetCurrentDBTimestamp();

            DBTimeHelper.SetTimeDirty();

            // Pending batched keys are sent whenever the app leaves the foreground.
            SendBatchedServerKeys();
        }

        Debug.Log("App " + (focused ? "focused" : "backgrounded"));
    }

	/// <summary>
	/// A pause counts as losing focus and a resume as gaining it, so both platforms' events reach
	/// the same logic.
	/// </summary>
	private void OnApplicationPause(bool paused)
	{
        Debug.Log("ServerManager.OnApplicationPause: Application paused: " + paused + ".");

        // The isFocused guard in OnApplicationFocus absorbs the duplicate event when focus also
        // fires for the same change.
        OnApplicationFocus(!paused);
    }

    // Clears the session headers.
	public void ClearData()
	{
		// Clears and then replaces the dictionary, leaving an empty header set that is not null.
		// Because SendWWWMessageEnum captures a session id only while wwwHeaders is null, no new
		// id is taken until a login request resets the field to null.
		if (wwwHeaders != null)
			wwwHeaders.Clear();
		wwwHeaders = new Dictionary<string, string>();
	}

	/// <summary>
	/// Starts as focused, so a first focus=true event does nothing.
	/// </summary>
	private bool isFocused = true;

	#endregion
	#region Send MSG (Codes from server > Text string translated to JSON)

	/// <summary>
	/// Variant with no raw-text callback. On an unsuccessful response WWWResponseReceived therefore
	/// calls processedCallback and shows the disconnect popup.
	/// </summary>
	public void SendHTTPMessage(string fieldName, string fieldString, string source, Action<ServerObj_Response> processedCallback = null, bool showSmallLoad = true)
	{
		SendWWWMessage(fieldName, fieldString, source, null, processedCallback, showSmallLoad);
	}

	/// <summary>
	/// fieldName is the form field that carries the JSON. source labels the log lines, serves as
	/// the analytics fallback and is passed on to the response handler.
	/// </summary>
	public void SendWWWMessage(string fieldName, string fieldString, string source, Action<string> callback = null, Action<ServerObj_Response> processedCallback = null, bool showSmallLoad = true)
	{	
		Debug.Log("<color=green>[SERVER MANAGER] --> </color> sending " + source);

		StartCoroutine(SendWWWMessageEnum(fieldName, fieldString, source, callback, processedCallback, showSmallLoad));
	}

	/// <summary>
	/// Waits for the request to finish and then runs onComplete. The caller polls the flag this
	/// sets, which lets its own loop check the loading-indicator time on every frame.
	/// </summary>
	IEnumerator SendCoroutine(UnityWebRequest www, Action onComplete)
	{
        yield return www.Send();
        onComplete();
	}

	// More or less the same thing but with retries.
	public IEnumerator SendWWWMessageEnum(string fieldName, string fieldString, string source, Action<string> callback = null, Action<ServerObj_Response> processedCallback = null, bool showSmallLoad = true)
	{
		// These values are shared by all attempts, so the 4-second indicator timer and the delay
		// reported to analytics are measured from the first send, not from each retry.
		var showingLoad = false;
		var startSend = Time.realtimeSinceStartup;
		var showLoadTime = startSend + SERVER_DELAY_SHOW_LOAD_TIME;

        string ivBase64 = null;

        // Encrypt it
		Dictionary<string, string> postData = new Dictionary<string, string>{{ fieldName, useEncryption ? BouncyCastleEncrypt(fieldString, out ivBase64) : fieldString }};
        
        // Attempts continue while the 60-second deadline has not passed and retryCount is at most
        // maxRetries. With maxRetries at 12 that allows at most 13 posts.
        int retryCount = 0;
		int maxRetries = 12;
		
		// Minimum gap between the starts of two attempts. Example: an attempt that starts at t=10
		// and fails at t=11 waits until t=15; an attempt that fails after 7 seconds is retried at
		// once.
		float minimumRetrySecondsDelta = 5.0f;		// 5 seconds
		float nextRetryAllowed = 0.0f; 			    // time when we will allow next retry
		
		UnityWebRequest www = null;
		
		float retryTime = 60.0f;
		
		var retryStart = Time.realtimeSinceStartup;
		
		// Deadline for starting new attempts only; an attempt already running may finish after it.
		// The first attempt always runs, so www is never null once the loop ends.
		float timeout = Time.realtimeSinceStartup + retryTime;

        // Try to retry.
		while (Time.realtimeSinceStartup < timeout && retryCount <= maxRetries)
		{
			// Each pass of the loop makes one attempt.
			www = null;

			// A fresh request is built for every attempt, because a UnityWebRequest can be sent
			// only once. postData and the headers are applied again each time.
			www = UnityWebRequest.Post(Settings.serverAddress, postData);

            // Sets a 10-second timeout through reflection, only when UnityWebRequest exposes a
            // property named timeout; otherwise the request keeps its default timeout.
            System.Reflection.PropertyInfo timeoutProperty =
                typeof(UnityWebRequest).GetProperty("timeout");
            if (timeoutProperty != null)
            {
                timeoutProperty.SetValue(www, 10, null);
            }

            // The server needs the IV to decrypt the payload, so the IV travels in this header.
            if (useEncryption)
                www.SetRequestHeader("ivBase64", ivBase64);

			// Stays null until a session id has been captured, so the first requests go out
			// without any stored headers.
			if (wwwHeaders != null)
            {
                // Add the headers, for authentication mostly.
                foreach (var pair in wwwHeaders)
                {
                    // Adds each stored header to the request; with a captured session this is the
                    // session id header.
                    www.SetRequestHeader(pair.Key, pair.Value);
                }
            }
			
			bool sendComplete = false;

			// Measured from this attempt's start and used after a failure to space out the
			// retries.
			nextRetryAllowed = Time.realtimeSinceStartup + minimumRetrySecondsDelta;

            StartCoroutine(SendCoroutine(www, () =>
            {
                sendComplete = true;
            }));

            // Polls once per frame until the request completes. After SERVER_DELAY_SHOW_LOAD_TIME,
            // showingLoad is set even when showSmallLoad is false, so the slow call is still
            // reported to analytics later.
            while (!sendComplete)
            {
                if (!showingLoad)
                {
                    if (Time.realtimeSinceStartup >= showLoadTime)
                    {
                        showingLoad = true;

                        if (showSmallLoad)
                        {
                            LoadingManager.Instance.ShowSmallLoad(0.8f);
                        }
                    }
                }

                yield return null;
            }

            
			// Any non-null error makes the attempt count as failed. A response with no error ends
			// the loop, whatever the body contains.
			if (www.error == null)
            {
                break;
            }
            else
			{
				Debug.LogWarning("error response, source: " + source + " - (retryCount " + retryCount + "/" + maxRetries + "  time: " + (Time.realtimeSinceStartup - retryStart).ToString("0.0") + " / " + retryTime.ToString("0.0") + ") " + 
					"error: " + www.error + ", response code: " + www.responseCode);

                // Waits only for the rest of the 5-second gap; there is no wait when the attempt
                // already took longer than that.
                var retryDelay = nextRetryAllowed - Time.realtimeSinceStartup;

                if (retryDelay > 0.0f)
                    yield return new WaitForSecondsRealtime(retryDelay);
            }

			// Counted after every failed attempt, whether or not a wait happened.
			++retryCount;
		}

        // Reached when the last attempt failed, either because the deadline passed or because the
        // attempt count ran out.
        if (www.error != null)
        {
            Debug.LogError("error response, source: " + source + " - (no more retries) error: " + www.error + ", response code: " + www.responseCode);

            string cmdSource = source;
            // Reads cmd from the plaintext JSON so analytics names the command; source is the
            // fallback when there is no cmd.
            Dictionary<string, object> fieldDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(fieldString);
            if (fieldDictionary != null && fieldDictionary.ContainsKey("cmd"))
            {
                cmdSource = (string)fieldDictionary["cmd"];
            }

            AnalyticsManager.Instance.ServerCallFailure(cmdSource, Time.realtimeSinceStartup - startSend, www.error);

            // The only choice offered is a game restart. Neither callback is called on this path,
            // so callers get no response for this request.
            PopupManager.Instance().NewOkayPopup(ScriptLocalization.TXT_SCRIPTS_Connection_Issue,
                ScriptLocalization.TXT_SCRIPTS_Connection_CouldNotConnect,
                delegate
                {
                    StartSceneManager.RestartGame();
                });
            
            yield break;
        }

        // clear headers if they're there and we're logging in
        if (wwwHeaders != null && fieldString.Contains("login") && fieldString.Contains("userID"))
		{
            // Runs for any request whose JSON text contains both "login" and "userID". Setting the
            // field to null lets the step below capture the session id from this response.
            wwwHeaders.Clear();
			wwwHeaders = null;
		}

        // put in headers to use server session otherwise
        if (wwwHeaders == null && fieldString != "{\"cmd\":\"user.create\"}" &&
			www.GetResponseHeaders() != null &&
			www.GetResponseHeaders().ContainsKey("X-LDM-SESSIONID"))
		{
			// The session id is captured only while no headers are stored, and the request is not
			// the exact compact string {"cmd":"user.create"}. Indented JSON from GenerateSendJson
			// never equals that string. After capture, every request sends this id until the
			// headers are cleared or replaced.
			string headerValue = www.GetResponseHeader("X-LDM-SESSIONID");
			wwwHeaders = new Dictionary<string, string>();
			wwwHeaders.Add("X-LDM-SESSIONID", headerValue);
        }

        // is it a small load?
		if (showingLoad)
		{
            // Hides the indicator only when this call showed it.
            if (showSmallLoad)
            {
	            LoadingManager.Instance.HideSmallLoad();
            }

            // The delay is reported even when showSmallLoad was false, because showingLoad tracks
            // elapsed time rather than what was shown.
            var cmdSource2 = source;

            var fieldDictionary2 = JsonConvert.DeserializeObject<Dictionary<string, object>>(fieldString);
            if (fieldDictionary2 != null && fieldDictionary2.ContainsKey("cmd"))
            {
                cmdSource2 = (string)fieldDictionary2["cmd"];
            }

			// Reports the total time since the first send, including any retries.
			AnalyticsManager.Instance.ServerCallDelay(cmdSource2, Time.realtimeSinceStartup - startSend);
        }
		
		// Here's the call to figure out the response.
		WWWResponseReceived(www, source, callback, processedCallback);
	}

    /// <summary>
    /// Rewrites each UTF-16 char. The low byte is XORed with n - i and the high byte with i, where
    /// n is the string length. A second pass uses the same n and i, so calling it twice returns the
    /// input. The result is interned.
    /// </summary>
    static string ToggleObfuscateString(string str)
    {
        int n = str.Length;
        char[] chars = new char[n];
        for (int i = 0; i < chars.Length; ++i)
        {
            char c = str[i];
            // Use a different xor pad for each byte.
            byte b1 = (byte)(c ^ (n - i));
            byte b2 = (byte)((c >> 8) ^ i);
            chars[i] = (char)((b2 << 8) | b1);
        }
        return System.String.Intern(new string(chars));
    }



    /// <summary>
    /// Encrypt using AES CBC. The returned string is base64 encoded.
    /// </summary>
    /// <param name="input">The potentially sensitive input string</param>
    /// <param name="iv_base64">The outputted base64 encoded initialization vector</param>
    /// <returns>The outputted encrypted data, base64 encoded</returns>
    public static string BouncyCastleEncrypt(string input, out string iv_base64)
    {
        // The plaintext is encoded as UTF-8 before encryption, and BouncyCastleDecrypt decodes it
        // back as UTF-8.
        byte[] Message = System.Text.Encoding.UTF8.GetBytes(input);

        // A fresh random 16-byte IV is made on every call and returned through iv_base64, so
        // encrypting the same text twice gives different output.
        SecureRandom rnd = new SecureRandom();
        byte[] IV = new byte[16];
        // randomly generate the Initialization vector
        rnd.NextBytes(IV);
        iv_base64 = Convert.ToBase64String(IV);


        string keyString = ToggleObfuscateString("cehc{vc{ppy8t97vybu<oobt97zmns:ytq");
        // The Base64 round trip gives back the same bytes, so the key is the UTF-8 encoding of
        // keyString. AES accepts keys of 16, 24 or 32 bytes only.
        byte[] Key = Convert.FromBase64String(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(keyString)));

        AesEngine aes = new AesEngine();
        CbcBlockCipher blockCipher = new CbcBlockCipher(aes);

        // CBC mode with PKCS7 padding, so the input is padded up to whole 16-byte blocks. A
        // 20-byte message becomes 32 bytes, and a 16-byte message becomes 32 because a full
        // padding block is added.
        PaddedBufferedBlockCipher cipher = new PaddedBufferedBlockCipher(new CbcBlockCipher(aes), new Pkcs7Padding());
        KeyParameter keyParam = new KeyParameter(Key);
        // Uses all 16 IV bytes, one AES block.
        ParametersWithIV keyParamWithIV = new ParametersWithIV(keyParam, IV, 0, 16);

        // true selects encryption.
        cipher.Init(true, keyParamWithIV);

        // For encryption, GetOutputSize already includes the padding, so ProcessBytes followed by
        // DoFinal fills the buffer exactly.
        byte[] outputBuffer = new byte[cipher.GetOutputSize(Message.Length)];
        int length = cipher.ProcessBytes(Message, outputBuffer, 0);
        cipher.DoFinal(outputBuffer, length);

        // The whole buffer is returned as Base64, and WWW form posting carries it as text.
        return Convert.ToBase64String(outputBuffer);

    }

    /// <summary>
    /// Decrypt using AES CBC. 
    /// </summary>
    /// <param name="input">The encrypted data, base64 encoded, and sent from the server</param>
    /// <param name="iv_base64">The encryption initialization vector, base64 encoded, and sent from the server.</param>
    /// <returns>The decrypted data.</returns>
    public static string BouncyCastleDecrypt(string input, string iv_base64)
    {


        // Derives the same key as BouncyCastleEncrypt.
        string keyString = ToggleObfuscateString("cehc{vc{ppy8t97vybu<oobt97zmns:ytq");
        byte[] Key = Convert.FromBase64String(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(keyString)));



        byte[] encryptedMessage = System.Text.Encoding.UTF8.GetBytes(input);
        // The IV comes from the response's ivBase64 header. ParametersWithIV below copies bytes 0
        // to 15, so the decoded IV must hold at least 16 bytes.
        byte[] IV = Convert.FromBase64String(iv_base64);

        //Create a new instance of the AesEngine class  
        AesEngine aes = new AesEngine();
        //create a new instance of the CBC Block cipher and set it to use AesEngine.
        CbcBlockCipher blockCipher = new CbcBlockCipher(aes);
        //Because this is a block cipher, we need to use the PaddedBufferedBlockCipher class to convert this block cipher into a Stream Cipher
        PaddedBufferedBlockCipher cipher = new PaddedBufferedBlockCipher(new CbcBlockCipher(aes), new Pkcs7Padding());
        //using a KeyParameter, pass the key into the AES Stream Cipher
        KeyParameter keyParam = new KeyParameter(Key);
        // A malformed key, IV or ciphertext throws here or below; WWWResponseReceived catches that
        // and treats the body as null.
        ParametersWithIV keyParamWithIV = new ParametersWithIV(keyParam, IV, 0, 16);


        // The response body is Base64 text of the ciphertext.
        byte[] encryptedMessageDec = Convert.FromBase64String(input);

        //initialize the cipher for decryption process
        cipher.Init(false, keyParamWithIV);
        //output byte buffer with size = encrypted input bytes
        byte[] outputbuffer = new byte[cipher.GetOutputSize(encryptedMessageDec.Length)];
        //process bytes with the ProcessBytes method. Will return the total number of bytes processed.
        int rc = cipher.ProcessBytes(encryptedMessageDec, outputbuffer, 0);
        //Using DoFinal to finalise the decryption process
        cipher.DoFinal(outputbuffer, rc);

        // The buffer is sized to the ciphertext length, padding included, but DoFinal copies only
        // the unpadded text, so the tail stays zero. Trim removes those zero chars. Example: 32
        // ciphertext bytes holding 20 bytes of text leave 12 zeros.
        return System.Text.Encoding.UTF8.GetString(outputbuffer, 0, outputbuffer.Length).Trim('\0');
    }
    #endregion

    #region Village/Generic Server Calls
    
	/// <summary>
	/// Most SendMSG_ methods follow this pattern. cmd names the server command, the other entries
	/// are its arguments, GenerateSendJson writes the JSON, and SendHTTPMessage posts it in the
	/// form field json with source as the label.
	/// </summary>
	public void SendMSG_getUserGachaItems(
        string boxID, 
        System.Action<ServerObj_Response> processedCallback = null
    )
	{
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
		
		keyVals.Add("cmd", 	"village.getUserGachaItems");
        keyVals.Add("boxID", 	boxID);
		string fieldString = GenerateSendJson(keyVals);
		SendHTTPMessage("json", fieldString, "village", processedCallback);
	}
    

	public void SendMSG_scheduleRichIOSNotification(
        int seconds, 
        string text, 
        string image, 
        System.Action<ServerObj_Response> processedCallback = null
    )
	{
	}

	public void SendMSG_cancelRichIOSNotification(
        string scheduledNotificationID, 
        System.Action<ServerObj_Response> processedCallback = null
    )
	{
	}

	/// <summary>
	/// amount is sent as a JSON number under the command village.purchaseCustomCoins.
	/// </summary>
	public void SendMSG_buyCoins(int amount, System.Action<ServerObj_Response> processedCallback = null)
	{
		Dictionary<string, object> keyVals = new Dictionary<string, object>();
		
		keyVals.Add("cmd", 	"village.purchaseCustomCoins");
		keyVals.Add("amount", 			amount);
		string fieldString = GenerateSendJson(keyVals);
		SendHTTPMessage("json", fieldString, "village", processedCallback);
	}

	/// <summary>
	/// Like SendMSG_buyCoins, but for village.purchaseCustomQuickLootStamina.
	/// </summary>
	public void SendMSG_buyKitsuneChips(int amount, System.Action<ServerObj_Response> processedCallback = null)
	{
		Dictionary<string, object> keyVals = new Dictionary<string, object>();
		
		keyVals.Add("cmd", 	"village.purchaseCustomQuickLootStamina");
		keyVals.Add("amount", 			amount);
		string fieldString = GenerateSendJson(keyVals);
		SendHTTPMessage("json", fieldString, "village", processedCallback);
	}

	/// <summary>
	/// The payload keys are sent exactly as spelled here, receit included, so renaming a key
	/// changes the request the server receives.
	/// </summary>
	public void SendMSG_buyIAP(string productID, string receit, string transactionID, System.Action<ServerObj_Response> processedCallback = null)
	{
		Dictionary<string, object> keyVals = new Dictionary<string, object>();
		
		keyVals.Add("cmd", 	"store.buyIAP");
		keyVals.Add("productID", 		productID);
        keyVals.Add("receit", receit);
        keyVals.Add("transactionID", transactionID);
		string fieldString = GenerateSendJson(keyVals);
		SendHTTPMessage("json", fieldString, "store", processedCallback);
	}

    /// <summary>
    /// The source label is dev.BuyIAP, which is what the response handler receives for this call.
    /// </summary>
    public void SendMSG_buyIAPDev(int craftingID, System.Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();

        keyVals.Add("cmd", "dev.buyIAP");
        keyVals.Add("craftingID", craftingID);
        string fieldString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", fieldString, "dev.BuyIAP", processedCallback);
    }
    #endregion
    #region Battle Commands
    /// <summary>
    /// unitIDs is written as a JSON array of numbers.
    /// </summary>
    public void SendMSG_battleStart(int battleID, List<int> unitIDs, System.Action<ServerObj_Response> processedCallback = null)
	{
		Dictionary<string, object> keyVals = new Dictionary<string, object>();
		
		keyVals.Add("cmd", 	"battle.battleStart");
		keyVals.Add("battleID", 		battleID);
		keyVals.Add("unitIDs", 			unitIDs);
		string fieldString = GenerateSendJson(keyVals);
		SendHTTPMessage("json", fieldString, "battle", processedCallback);
	}

	public void SendMSG_battleOver(bool win, FriendshipObj[] friendExp, List<BattleCharacter> defeatedEnemies, List<UnitSurviveObj> unitSurvival, int wavesDefeated = 1, System.Action<ServerObj_Response> processedCallback = null)
	{
        // A win is always reported as 1000 waves defeated, whatever was passed in; a loss sends
        // wavesDefeated as given, which defaults to 1.
        if (win)
            wavesDefeated = 1000;

        // Collects each defeated enemy's battleEnemyID. A null list sends an empty array.
        List<string> battleEnemyIDs = new List<string>();
        if (defeatedEnemies != null)
        {
            for (int i = 0; i < defeatedEnemies.Count; i++)
            {
                battleEnemyIDs.Add(defeatedEnemies[i].character.battleEnemyID);
            }
        }

        // battleOverKey and the game mode are read from BattleInitData when this method runs.
        Dictionary<string, object> keyVals = new Dictionary<string, object>
        {
            {"cmd", "battle.battleOver"},
            {"battleOverKey", BattleInitData.battleOverKey},
            {"friendship", friendExp},
            {"defeatedUnitIDs", battleEnemyIDs},
            {"wavesDefeated", wavesDefeated},
            {"unitSurvival", unitSurvival}
        };

        // eventID is added only in challenge-event mode, so other modes send no eventID key.
        if (BattleInitData.gameMode == GameMode.ChallangeEvent)
            keyVals.Add("eventID", BattleInitData.eventID);

        string fieldString = GenerateSendJson(keyVals);
		SendHTTPMessage("json", fieldString, "battle", processedCallback);
	}

	/// <summary>
	/// The battle id is sent as a number with source label quick loot.
	/// </summary>
	public void SendMSG_quickLoot(int battleID, System.Action<ServerObj_Response> processedCallback = null)
	{
		Dictionary<string, object> keyVals = new Dictionary<string, object>();
		
		keyVals.Add("cmd", 		"battle.quickLoot");
		keyVals.Add("battleID", battleID);

		string fieldString = GenerateSendJson(keyVals);
		SendHTTPMessage("json", fieldString, "quick loot", processedCallback);
	}
    #endregion

    #region


	// Just sends a link request. do not save any response keys or currency stuff

    
	public void SendMSG_testLinkAccount(string platform, string platformUserID)
	{
        // No callback is passed. On success only the response handler sees the reply; on failure
        // the disconnect popup appears.
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        
        keyVals.Add("cmd",                      "user.linkAccount");
        keyVals.Add("platform",                 platform);
        keyVals.Add("platformUserID",           platformUserID);

        string fieldString = GenerateSendJson(keyVals);
        // Logs the full request JSON as a warning before sending.
        Debug.LogWarning("[SOCIAL TEST] linking string: " + fieldString);

        SendHTTPMessage("json", fieldString, "linkAccount");
    }

    /// <summary>
    /// Checks to see if the platform account is linked to an existing account.
    /// </summary>
	public void SendMSG_checkLinkedAccounts(string platform, string platformID, System.Action<ServerObj_Response> processedCallback = null)
	{
        // The platform and its user id travel under the keys platform and platformID.
        Dictionary<string, object> keyVals = new Dictionary<string, object>();

        keyVals.Add("cmd", 						"user.checkForlinkedAccount");
        keyVals.Add("platform", 				platform);
        keyVals.Add("platformID",         platformID);

        string fieldString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", fieldString, "checkLinkedAccounts", processedCallback);
    }

	public void SendMSG_removeSocialLink(string platform, string platformID, int userID, string password, System.Action<ServerObj_Response> processedCallback = null)
	{
        // Sends the platform link to remove together with the account's userID and password.
        Dictionary<string, object> keyVals = new Dictionary<string, object>();

        keyVals.Add("cmd", 						"user.removeSocialLink");
        keyVals.Add("platform",                 platform);
        keyVals.Add("platformID",               platformID);
        keyVals.Add("userID",                   userID);
        keyVals.Add("password",                 password);

        string fieldString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", fieldString, "removeSocialLink", processedCallback);
    }

	public void SendMSG_LinkFB(string id, System.Action<ServerObj_Response> processedCallback = null)
	{
		// The Facebook id travels under the key fbid.
		Dictionary<string, object> keyVals = new Dictionary<string, object>();
		
		keyVals.Add("cmd", 	"facebook.link");
		keyVals.Add("fbid", 		id);

		string fieldString = GenerateSendJson(keyVals);
		SendHTTPMessage("json", fieldString, "linkfb", processedCallback);
	}

	public void SendMSG_OverrideFB(string id, System.Action<ServerObj_Response> processedCallback = null)
	{
		// Same payload as SendMSG_LinkFB, but with the command facebook.overrideLink.
		Dictionary<string, object> keyVals = new Dictionary<string, object>();
		
		keyVals.Add("cmd", 	"facebook.overrideLink");
		keyVals.Add("fbid", 		id);

		string fieldString = GenerateSendJson(keyVals);
		
		SendHTTPMessage("json", fieldString, "overridefb", processedCallback);
	}

	public void SendMSG_changeAccountName(string newName, System.Action<ServerObj_Response> processedCallback = null)
	{
		// The new name travels under userName. SendMSG_changeUserNameWithCost also updates the
		// currency afterward.
		Dictionary<string, object> keyVals = new Dictionary<string, object>();
		
		keyVals.Add("cmd", 	"user.changeName");
		keyVals.Add("userName", 		newName);

		string fieldString = GenerateSendJson(keyVals);
		SendHTTPMessage("json", fieldString, "nameChange", processedCallback);
	}
    #endregion

    #region Dev Commands
    public void SendMSG_DonateTokens(int id, int count, int titanId, Action<ServerObj_Response> processedCallback = null)
    {
        // id and count travel as itemID and quantity, and titanId as titanID.
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd",      "guild.donateToTitan");
        keyVals.Add("itemID",   id);
        keyVals.Add("quantity", count);
        keyVals.Add("titanID", titanId);

        string fieldString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", fieldString, "donateToTitan", processedCallback);
    }

	public void SendMSG_dev_addCurrency(int currencyType, int i)
	{
	}

	public void SendMSG_dev_emptyCurrency(int currencyType)
	{
	}

	public void SendMSG_dev_addTrophies(int t)
	{
	}
		
	public void SendMSG_storeBuyDailyHero(int classID, int q, System.Action<ServerObj_Response> processedCallback = null)
	{
        // classID and q are both sent as numbers.
        Dictionary<string, object> keyVals = new Dictionary<string, object>();

        keyVals.Add("cmd", "store.buyDailyHero");
        keyVals.Add("classID", classID);
        keyVals.Add("q", q);
        string fieldString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", fieldString, "buyDailyHero", processedCallback);
	}

	public void SendMSG_storeClaimDailyStoreItem(string storeEventItemID, string scheduleID, System.Action<ServerObj_Response> processedCallback = null)
	{
        // Both ids are sent as strings.
        Dictionary<string, object> keyVals = new Dictionary<string, object>();

        keyVals.Add("cmd", "store.claimDailyStoreItem");
        keyVals.Add("storeEventItemID", storeEventItemID);
        keyVals.Add("scheduleID", scheduleID);
        string fieldString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", fieldString, "claimDailyStoreItem", processedCallback);
	}

	public void SendMSG_devGetTime()
	{
        // Sends no callback, so the reply reaches only the response handler.
        Dictionary<string, object> keyVals = new Dictionary<string, object>();

        keyVals.Add("cmd", 	"village.devGetTime");
		string fieldString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", fieldString, "devGetTime");
	}
    #endregion

    #region Village Keys Update etc

	public void SendMSG_getDailyHeroes(System.Action<ServerObj_Response> processedCallback = null)
	{
        // The server command is spelled store.getDailyHeros.
        Dictionary<string, object> keyVals = new Dictionary<string, object>();

        keyVals.Add("cmd", "store.getDailyHeros");
		string fieldString = GenerateSendJson(keyVals);
		SendHTTPMessage("json", fieldString, "getDailyHeros", processedCallback);
	}

	public void SendMSG_doResetableAction(ResetTimerManager.ResetType resetActionType, System.Action<ServerObj_Response> processedCallback = null)
	{
        Dictionary<string, object> keyVals = new Dictionary<string, object>();

        keyVals.Add("cmd", "village.doResetableAction");
		// The reset type is sent as its integer enum value.
		keyVals.Add("resetActionType", (int)resetActionType);
		// keyUsed is always 0 in this request.
		keyVals.Add("keyUsed", 0);
		string fieldString = GenerateSendJson(keyVals);
		SendHTTPMessage("json", fieldString, "resetableAction", processedCallback);
	}
	
	public void SendMSG_getDailyReward(bool devAddDay = false)
	{
		Dictionary<string, object> keyVals = new Dictionary<string, object>();

		keyVals.Add("cmd", "village.getDailyRewardTest");
		string fieldString = GenerateSendJson(keyVals);
		// The reply always goes to OnGetDailyReward instead of a caller-supplied callback.
		SendHTTPMessage("json", fieldString, "getDailyReward", OnGetDailyReward);
	}
	/// <summary>
	/// The response may be null after a parse failure, or unsuccessful, when it reaches the daily
	/// rewards menu.
	/// </summary>
	void OnGetDailyReward(ServerObj_Response response)
	{
		menu_DailyRewards.SetDailyRewardsResponse(response);
	}
	
	public void SendMSG_checkTimedKey(System.Action<ServerObj_Response> processedCallback = null)
	{
        Dictionary<string, object> keyVals = new Dictionary<string, object>();

        // Only the command is sent.
        keyVals.Add("cmd", "village.checkTimedKey");
		string fieldString = GenerateSendJson(keyVals);
		SendHTTPMessage("json", fieldString, "checkTimedKey", processedCallback);
	}
	
	public void SendMSG_getResetableActionTimes(System.Action<ServerObj_Response> processedCallback = null)
	{
        Dictionary<string, object> keyVals = new Dictionary<string, object>();

        // Only the command is sent, under the source label getResetTimers.
        keyVals.Add("cmd", "village.getResetableTimers");
		string fieldString = GenerateSendJson(keyVals);
		SendHTTPMessage("json", fieldString, "getResetTimers", processedCallback);
	}


    #region Add Items + Keys for Dev

	public void SendMSG_addItem(int itemID, int q, bool extra = false, System.Action<ServerObj_Response> processedCallback = null)
	{
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        // extra is written as a JSON true or false.
        keyVals.Add("cmd", "dev.addItem");
        keyVals.Add("itemID", itemID);
        keyVals.Add("quantity", q);
        keyVals.Add("extra", extra);
        string fieldString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", fieldString, "devtool", processedCallback);
	}

    public void SendMSG_addItems(List<AddItemObj> additems, System.Action<ServerObj_Response> processedCallback = null)
    {
    }
	
    public void SendMSG_redeemGuildItem(int giftId, int claimAmount, System.Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        // The source label is event, the same label SendMSG_getGuildItem uses.
        keyVals.Add("cmd", "guild.claimGuildItems");
        keyVals.Add("giftId", giftId);
        keyVals.Add("claimAmount", claimAmount);

        string fieldString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", fieldString, "event", processedCallback);
    }
    
    public void SendMSG_getGuildItem(System.Action<ServerObj_Response> processedCallback = null)
    {
        // Hand-built compact JSON, posted just like the generated JSON.
        string fieldString = "{\"cmd\":\"guild.getGuildItems\"}";
        SendHTTPMessage("json", fieldString, "event", processedCallback);
    }

	public void SendMSG_UpgradeSkill(int unitID, string skillUpgradeID, System.Action<ServerObj_Response> processedCallback = null)
	{
		// Hand-built JSON in which unitID is quoted, so the server receives text such as "42".
		// skillUpgradeID is inserted without escaping, so it must not contain quotes or
		// backslashes.
		string fieldString = "{\"cmd\":\"user.upgradeSkill\",\"unitID\":\"" + unitID + "\",\"skillUpgradeID\":\"" + skillUpgradeID + "\"}";
		SendHTTPMessage("json", fieldString, "skillUpgrade", processedCallback);
	}
	
	public void SendMSG_villageCraft(int craftingID, string source, int unitID = -10, System.Action<ServerObj_Response> processedCallback = null, int qty = 1)
	{
        Dictionary<string, object> keyVals = new Dictionary<string, object>();

        keyVals.Add("cmd", "village.craft");
        keyVals.Add("craftingID", craftingID);
        keyVals.Add("qty", qty);

        // unitID defaults to -10 and is sent only when positive, so crafting without a unit leaves
        // the field out. qty defaults to 1.
        if (unitID > 0)
            keyVals.Add("unitID", unitID);

        string fieldString = GenerateSendJson(keyVals);
        // The caller's own source label is passed through to logs and the response handler.
        SendHTTPMessage("json", fieldString, source, processedCallback);
    }

	public void SendMSG_sellUnit(int unitID)
	{
		// unitID is quoted in this hand-built JSON.
		string fieldString = "{\"cmd\":\"village.sellUnit\",\"unitID\":\"" + unitID + "\"}";
		SendHTTPMessage("json", fieldString, "sellUnit");
	}
	
	public void SendMSG_rankupUnit(int unitID)
	{
		// Unlike SendMSG_sellUnit, unitID is unquoted here, and showSmallLoad is false, so no
		// indicator appears.
		string fieldString = "{\"cmd\":\"village.rankUpUnit\",\"unitID\":" + unitID + "}";
		SendHTTPMessage("json", fieldString, "rankUpUnit", null, false);
	}

    public void SendMSG_addKey(int keyID, bool showSmallLoad = true)
    {
        // A batched id is counted once on the device and the method returns without any request.
        for(int i = 0; i < BATCHED_SERVER_KEYS.Length; i++)
        {
            if(keyID == BATCHED_SERVER_KEYS[i])
            {
                BatchServerKey(keyID, 1);
                return;
            }
        }

        // Ids of zero or less are logged and dropped. This check comes after the batched check,
        // which never matches them because every listed id is positive.
        if(keyID <= 0)
        {
            Debug.LogError("ServerManager.SendMSG_addKey: Trying to add invalid key with id \"" + keyID + "\".");
            return;
        }

        // Delegates with quantity 1, so both overloads share the JSON format.
        SendMSG_addKey(keyID, 1, showSmallLoad);
    }

    public void SendMSG_addKey(int keyID, int quantity, bool showSmallLoad = true)
    {
        // A batched id gets the whole quantity added to its stored count, and no request is made.
        for (int i = 0; i < BATCHED_SERVER_KEYS.Length; i++)
        {
            if (keyID == BATCHED_SERVER_KEYS[i])
            {
                BatchServerKey(keyID, quantity);
                return;
            }
        }

        if (keyID <= 0)
        {
            Debug.LogError("ServerManager.SendMSG_addKey: Trying to add invalid key with id \"" + keyID + "\".");
            return;
        }

        // Hand-built compact JSON. Example: keyID 7 with quantity 3 gives
        // {"cmd":"dev.addKey","keyID":7,"quantity":3}.
        string fieldString = "{\"cmd\":\"dev.addKey\",\"keyID\":" + keyID + ",\"quantity\":" + quantity + "}";
        SendHTTPMessage("json", fieldString, "devtool", null, showSmallLoad);
    }

    /// <summary>
    /// Filters ids for SendMSG_addKeys and changes the caller's array in place: each batched id is
    /// counted through BatchServerKey and then overwritten with 0. newLength drops once for each
    /// entry removed. The copy keeps only positive values, in their original order, duplicates
    /// included. Example: {5, 20, -1, 5} counts 20, logs -1 and returns {5, 5}.
    /// </summary>
    private int[] ValidateKeyArray(int[] keyIDs)
    {
        int newLength = keyIDs.Length;

        for (int j = 0; j < keyIDs.Length; j++)
        {
            if (keyIDs[j] <= 0)
            {
                Debug.LogError("ServerManager.ValidateKeyArray: Trying to add invalid key with id \"" + keyIDs[j] + "\".");
                // A non-positive id never matches the positive batched ids below, so it is counted
                // as removed only once.
                newLength--;
            }

            for (int i = 0; i < BATCHED_SERVER_KEYS.Length; i++)
            {
                if (keyIDs[j] == BATCHED_SERVER_KEYS[i])
                {
                    BatchServerKey(keyIDs[j], 1);
                    // Zeroing the entry makes the copy loop below skip it.
                    keyIDs[j] = 0;
                    newLength--;
                }
            }
        }

        // The new array is sized from newLength, which matches the number of positive entries
        // left.
        int[] newKeys = new int[newLength];

        int newIndex = 0;

        for (int i = 0; i < keyIDs.Length; i++)
        {
            if (keyIDs[i] > 0)
            {
                newKeys[newIndex] = keyIDs[i];
                ++newIndex;
            }
        }

        return newKeys;
    }

    public void SendMSG_addKeys(int[] keyIDs, bool showSmallLoad = true)
    {
        // The returned array holds only ids that should be sent now.
        keyIDs = ValidateKeyArray(keyIDs);

        // Nothing is sent when every id was batched or invalid.
        if (keyIDs.Length <= 0)
            return;

        // Written as a JSON array, for example [5,5].
        string keyArrString = JsonConvert.SerializeObject(keyIDs);
        string fieldString = "{\"cmd\":\"dev.addKeys\",\"keys\":" + keyArrString + "}";

        Debug.LogWarning(" > sending " + fieldString);

        SendHTTPMessage("json", fieldString, "devtool", null, showSmallLoad);
    }

    private void SendMSG_addBatchedKeys(Dictionary<int, int> keyIDs)
    {
        // Json.NET writes the int-keyed dictionary as an object with string keys, for example
        // {"20":2,"601":1}.
        string keyArrString = JsonConvert.SerializeObject(keyIDs);
        string fieldString = "{\"cmd\":\"dev.addKeysWithQuantities\",\"keys\":" + keyArrString + "}";

        Debug.LogWarning(" > sending " + fieldString);

        // Sent without a loading indicator, because it runs as the app goes to the background.
        SendHTTPMessage("json", fieldString, "devtool", null, false);
    }
    #endregion

    public void SendMSG_upgradeItemSlot(int unitID, int slotID)
	{
		// Both ids are quoted in this hand-built JSON.
		string fieldString = "{\"cmd\":\"village.upgradeItemSlot\",\"unitID\":\"" + unitID + "\",\"slotID\":\"" + slotID + "\"}";
		SendHTTPMessage("json", fieldString, "upgradeItemSlot");
	}
	
	public void SendMSG_villageConsumeUnitEXPItem(int unitID, int itemID, Action<ServerObj_Response> callback)
	{
		// Both ids are quoted, and the caller's callback receives the processed response.
		string fieldString = "{\"cmd\":\"village.consumeUnitEXPItem\",\"unitID\":\"" + unitID + "\",\"itemID\":\"" + itemID + "\"}";
        SendHTTPMessage("json", fieldString, "consumeUnitEXPItem", callback);
	}

    public void SendMSG_villageConsumeUnitEXPItems(int unitID, Dictionary<int, int> expItems, Action<ServerObj_Response> callback)
	{  
        // expItems maps item id to quantity and is written as an object such as {"101":3}. unitID
        // is quoted.
        string expItemsString = JsonConvert.SerializeObject(expItems);

        string fieldString = "{\"cmd\":\"village.consumeUnitEXPItemsWithQuantities\",\"unitID\":\"" + unitID + "\",\"items\":" + expItemsString + "}";
        SendHTTPMessage("json", fieldString, "consumeUnitEXPItem", callback);
	}
	
	public void SendMSG_villagePurchaseMaxStamina(int stamType, int amount, System.Action<ServerObj_Response> processedCallback = null)
	{
		// Only the command is sent, under the source label shop.
		string fieldString = "{\"cmd\":\"village.purchaseMaxStamina\"}";
        SendHTTPMessage("json", fieldString, "shop", processedCallback);
    }
	
	public void SendMSG_devRefillStamina(int stamType, int amount)
	{
	}
    #endregion

	#region Pets

	public void SendMSG_villageSellPet(List<int> petIDs, System.Action<ServerObj_Response> processedCallback = null)
	{
        Dictionary<string, object> keyVals = new Dictionary<string, object>();

        keyVals.Add("cmd", "village.sellPetMulti");
		// petIDs is written as a JSON array, so several pets are sold in one request.
		keyVals.Add("petIDs", petIDs);
		
		string fieldString = GenerateSendJson(keyVals);
		SendHTTPMessage("json", fieldString, "sellPet", processedCallback);
	}

	public void SendMSG_villageEquipPet(int petID, int unitID, System.Action<ServerObj_Response> processedCallback = null)
	{
        Dictionary<string, object> keyVals = new Dictionary<string, object>();

        // The pet and the unit it is equipped to are sent as numbers.
        keyVals.Add("cmd", "village.equipPetMulti");
        keyVals.Add("petID", petID);
        keyVals.Add("unitID", unitID);

        string fieldString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", fieldString, "equipPet", processedCallback);
    }

	public void SendMSG_villageUnequipPet(int petID, int unitID, System.Action<ServerObj_Response> processedCallback = null)
	{
        Dictionary<string, object> keyVals = new Dictionary<string, object>();

        // Same fields as the equip request, with the command village.unequipPetMulti.
        keyVals.Add("cmd", "village.unequipPetMulti");
        keyVals.Add("petID", petID);
        keyVals.Add("unitID", unitID);

        string fieldString = GenerateSendJson(keyVals);
		SendHTTPMessage("json", fieldString, "unequipPetMulti", processedCallback);
	}

	public void SendMSG_villageActivatePet(int petID, int unitID, System.Action<ServerObj_Response> processedCallback = null)
	{
        Dictionary<string, object> keyVals = new Dictionary<string, object>();

        // Same fields as the equip request, with the command village.activatePetMulti.
        keyVals.Add("cmd", "village.activatePetMulti");
        keyVals.Add("petID", petID);
        keyVals.Add("unitID", unitID);

        string fieldString = GenerateSendJson(keyVals);
		SendHTTPMessage("json", fieldString, "activatePetMulti", processedCallback);
	}

	public void SendMSG_villageUpgradePet(int petID, int numUpgrades = 1, System.Action<ServerObj_Response> processedCallback = null)
	{
        Dictionary<string, object> keyVals = new Dictionary<string, object>();

        keyVals.Add("cmd", "village.upgradePetMulti");
        keyVals.Add("petID", petID);
        // numUpgrades travels under upgradeCount and defaults to 1.
        keyVals.Add("upgradeCount", numUpgrades);

        string fieldString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", fieldString, "upgradePetMulti", processedCallback);
	}

	#endregion

	#region PVP ZONE

	public void SendMSG_pvpClaimWinStreakReward(System.Action<ServerObj_Response> processedCallback = null)
	{
		// Hand-built compact JSON with only the command.
		string fieldString = "{\"cmd\":\"pvp.claimWinStreakReward\"}";
		SendHTTPMessage("json", fieldString, "pvpClaimReward", processedCallback);
	}
	
	public void SendMSG_pvpGetOpponents(System.Action<ServerObj_Response> processedCallback = null)
	{
		string fieldString = "{\"cmd\":\"pvp.getOpponents\"}";
        // showSmallLoad is false, so this call never shows the indicator.
        SendHTTPMessage("json", fieldString, "getOpponents", processedCallback, false);
    }
	
	public void SendMSG_pvpRefreshOpponents(System.Action<ServerObj_Response> processedCallback = null)
	{
		string fieldString = "{\"cmd\":\"pvp.refreshOpponents\"}";
		SendHTTPMessage("json", fieldString, "refreshOpponents", processedCallback);
	}
	
	public void SendMSG_pvpDoRaidMatchMaking()
	{
		string fieldString = "{\"cmd\":\"pvp.doRaidMatchMaking\"}";
		// Sent with no callback.
		SendHTTPMessage("json", fieldString, "doRaidMatchMaking");
	}
	
	public void SendMSG_pvpStartMatch(int oppID, System.Action<ServerObj_Response> processedCallback = null)
	{
		// oppID is quoted in this hand-built JSON.
		string fieldString = "{\"cmd\":\"pvp.startMatch\",\"oppID\":\"" + oppID + "\"}";
		SendHTTPMessage("json", fieldString, "startMatch", processedCallback);
	}

	public void SendMSG_pvpEndMatch(int pvpID, int oppID, bool win, List<object> heroData, List<object> enemyData, List<BattleCharacter> defeatedEnemies, int[] giveItems = null, 
		string enemyGuildName = "", int enemyGuildFlag = -1, List<object> heroPets = null, List<object> enemyPets = null, System.Action<ServerObj_Response> processedCallback = null)
	{
        // updates the PVP screen if needed
        BrawlManager.Instance.GetBrawl((brawl) =>
        {
            // Runs when the brawl lookup answers. It sets up the brawl-over notification only when
            // a brawl exists and the current user is in it.
            if (brawl != null)
            {
                if (brawl.UserByID(BlitzHelper.currentUser.ID) != null)
                {
                    NotificationManager.Instance.SetupBrawlOver();
                }
            }
        }, null, false);

		// Collects each defeated enemy's unitID. A null list sends an empty array.
		List<int> defeatedUnitIDs = new List<int>();
        if (defeatedEnemies != null)
        {
            for (int i = 0; i < defeatedEnemies.Count; i++)
            {
                defeatedUnitIDs.Add(defeatedEnemies[i].character.unitID);
            }
        }

		// win is sent as 1 or 0 rather than a JSON boolean.
		int winInt = (win) ? 1 : 0;
		
        Dictionary<string, object> keyVals = new Dictionary<string, object>();

        keyVals.Add("cmd", 						"pvp.matchOver");
        keyVals.Add("pvpID", 					pvpID);
        keyVals.Add("oppID", 					oppID);
        keyVals.Add("win", 					    winInt);
        keyVals.Add("items", 					giveItems);
        // heroData and enemyData are sent as arrays. giveItems, heroPets and enemyPets are written
        // as null when they are not given.
        keyVals.Add("heroData", 				heroData.ToArray());
        keyVals.Add("enemyData", 				enemyData.ToArray());
        keyVals.Add("defeatedUnitIDs", 			defeatedUnitIDs);
        keyVals.Add("enemyGuildName", 			enemyGuildName);
        keyVals.Add("enemyGuildFlag", 			enemyGuildFlag);
        keyVals.Add("heroPets", 				heroPets);
        keyVals.Add("enemyPets", 				enemyPets);

        string fieldString = GenerateSendJson(keyVals);

		// The cached opponent is cleared before the result is sent.
		BrawlManager.Instance.ClearCachedOpponent();

        // give the next placement match key on a win
        if (win)
        {
            // On a win, the first placement-match key the user does not have yet is added. At most
            // one key is added per win, and none once the user has them all.
            for (int i = 0; i < DB.PvpDB.s_PlacementMatchkeys.Length; ++i)
            {
                if (!BlitzHelper.currentUser.keys.ContainsKey(DB.PvpDB.s_PlacementMatchkeys[i]))
                {
                    // Goes through SendMSG_addKey, so an id that is also batched is only counted
                    // on the device.
                    SendMSG_addKey(DB.PvpDB.s_PlacementMatchkeys[i]);
                    break;
                }
            }
        }

        // This request is started after any placement key request above.
        SendHTTPMessage("json", fieldString, "pvp", processedCallback);
    }

	public void SendMSG_pvpGetLogs(System.Action<ServerObj_Response> processedCallback = null)
	{
        // Collection initializer form of the usual single-command payload.
        Dictionary<string, object> keyVals = new Dictionary<string, object> { { "cmd", "pvp.getPVPLogs" } };

        string fieldString = GenerateSendJson(keyVals);
		SendHTTPMessage("json", fieldString, "pvpLogs", processedCallback);
	}

	public void SendMSG_pvpSetPVPDefender(List<int> defenders, List<int> defenderPower)
	{
        Dictionary<string, object> keyVals = new Dictionary<string, object>();
        keyVals.Add("cmd", "pvp.setPVPDefender");
        // defenders and defenderPower are sent as two parallel arrays.
        keyVals.Add("defenders", defenders);
        keyVals.Add("defenderPower", defenderPower);

        string fieldString = GenerateSendJson(keyVals);

        // Sent with no callback.
        SendHTTPMessage("json", fieldString, "pvp");
    }

	public void SendMSG_devSimulateTournamentCompetition(int weekID, System.Action<ServerObj_Response> processedCallback = null)
	{
        Dictionary<string, object> keyVals = new Dictionary<string, object>();

        // weekID is sent under the source label devtool.
        keyVals.Add("cmd", "pvp.devSimulateCompetition");
        keyVals.Add("weekID", weekID);

        string fieldString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", fieldString, "devtool", processedCallback);
    }

	public void SendMSG_devGenerateTournament(System.Action<ServerObj_Response> processedCallback = null)
	{
        // Only the command is sent.
        Dictionary<string, object> keyVals = new Dictionary<string, object> { { "cmd", "pvp.generateTournaments" } };

        string fieldString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", fieldString, "pvp", processedCallback);
	}

    public void SendMSG_devGetUnclaimedRewards(System.Action<ServerObj_Response> processedCallback = null)
    {
        // Logs a warning each time the call is made.
        Debug.LogWarning("TEMP SERVER CALL! to be moved to server later");

        Dictionary<string, object> keyVals = new Dictionary<string, object> { { "cmd", "pvp.GetUnclaimedPvpRewards" } };

        string fieldString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", fieldString, "pvp", processedCallback);
    }
    #endregion
    #region Game Mail
    /// <summary>
    /// Requests the mails a player has received.
    /// </summary>
    /// <param name="processedCallback"></param>
    public void SendMSG_GetMail(System.Action<ServerObj_Response> processedCallback = null)
    {
        // Only the command is sent, without a loading indicator.
        string fieldString = GenerateSendJson(
            new Dictionary<string, object> {
	            { "cmd", "mail.getMail" },
            });

        SendHTTPMessage("json", fieldString, "getmail", processedCallback, false);
    }
    public void SendMSG_setMailRead(
        int userMailID,
        int mailID,
        System.Action<ServerObj_Response> processedCallback = null)
    {
        Dictionary<string, object> keyVals = new Dictionary<string, object>();

        keyVals.Add("cmd", "mail.setMailRead");
        // Both ids are sent as strings.
        keyVals.Add("userMailID", userMailID.ToString());
        keyVals.Add("mailID", mailID.ToString());

        string fieldString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", fieldString, "setMailRead", 
            processedCallback, false);
    }

    public void SendMSG_getMailEx(string language, 
        System.Action<ServerObj_Response> processedCallback = null)
    {
        // The language code travels under lang.
        string fieldString = GenerateSendJson(
            new Dictionary<string, object> {
	            { "cmd", "mail.getMailEx" }, {"lang", language }
            });

        SendHTTPMessage("json", fieldString, "getMailEx", processedCallback, false);
    }

    public void SendMSG_getMailRewards(int mailID, 
        System.Action<ServerObj_Response> processedCallback = null)
    {
        // mailID is sent as a number under the command mail.claimRewards.
        string fieldString = GenerateSendJson(
            new Dictionary<string, object> {
	            { "cmd", "mail.claimRewards"},
	            { "mailID", mailID}
            });

        SendHTTPMessage("json", fieldString, "claimRewards", processedCallback, false);
    }

    public void SendMSG_GetNews(string language,
        System.Action<ServerObj_Response> processedCallback = null)
    {
        // The language code travels under lang, as in SendMSG_getMailEx.
        string fieldString = GenerateSendJson(
            new Dictionary<string, object> {
	            { "cmd", "news.getNews" }, {"lang", language}
            });

        SendHTTPMessage("json", fieldString, "getNews", processedCallback, false);
    }

    public void SendMSG_NewsRead(string[] id, 
        System.Action<ServerObj_Response> processedCallback = null)
    {
        // The news ids are written as a JSON array of strings under newsIDs.
        string fieldString = GenerateSendJson(
            new Dictionary<string, object> {
	            { "cmd", "news.setReadFlag" },
	            { "newsIDs", id}
            });

        SendHTTPMessage("json", fieldString, "setReadFlag", 
            processedCallback, false);
    }
    #endregion
    public void SendMSG_getCurrentPVPTournament(System.Action<ServerObj_Response> processedCallback = null, bool showSmallLoad = true)
	{
        Dictionary<string, object> keyVals = new Dictionary<string, object>
        {
            { "cmd", "pvp.getCurrentTournament" }
        };

        string fieldString = GenerateSendJson(keyVals);
        // The caller decides whether the indicator may appear.
        SendHTTPMessage("json", fieldString, "getPVPTourny", processedCallback, showSmallLoad);
    }
    #region Leaderboard
    public void SendMSG_getWorldPVPRankings(int minRank, int maxRank, System.Action<ServerObj_Response> processedCallback = null, bool showSmallLoad = true)
    {
        // minRank and maxRank are passed to the server unchanged.
        Dictionary<string, object> keyVals = new Dictionary<string, object>
        {
            { "cmd", "pvp.getWorldPVPRankings" },
            { "minRank", minRank},
            { "maxRank", maxRank}
        };

        string fieldString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", fieldString, "getWorldPVPRankings", processedCallback, showSmallLoad);
    }

    public void SendMSG_getBigBrawlRankings(int seasonID,
        int minRank,
        int maxRank,
        System.Action<ServerObj_Response> processedCallback = null,
        bool showSmallLoad = true)
    {
        // seasonID selects the season whose rank range is requested.
        Dictionary<string, object> keyVals = new Dictionary<string, object>
        {
            { "cmd", "pvp.getBigBrawlRankings" },
            { "seasonID", seasonID},
            { "minRank", minRank},
            { "maxRank", maxRank}
        };

        string fieldString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", fieldString, "getBigBrawlRankings", processedCallback, showSmallLoad);
    }

    public void SendMSG_claimBigBrawlRewards(System.Action<ServerObj_Response> processedCallback = null)
    {
        // Only the command is sent.
        Dictionary<string, object> keyVals = new Dictionary<string, object> { { "cmd", "pvp.claimBigBrawlRewards" } };

        string fieldString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", fieldString, "claimBigBrawlRewards", processedCallback);
    }

    #endregion

    #region Qualifiers

    public void SendMSG_giveUserExp(long amount)
	{
		// amount is quoted, so the server receives it as text.
		string fieldString = "{\"cmd\":\"village.giveUserExp\",\"amount\":\"" + amount + "\"}";
		SendHTTPMessage("json", fieldString, "giveUserExp");
	}

	public void SendMSG_DEV_resetCache()
	{
	}

    public void SendMSG_qualifier(string qualifier, object value)
	{
		// String values are wrapped in quotes, while other values are inserted through their
		// ToString output. Example: ("tutorial", 3) gives "value":3, and ("name", "abc") gives
		// "value":"abc". Neither qualifier nor a string value is escaped.
		if (value is string) 
			value = "\""+value+"\"";
		
		string fieldString = "{\"cmd\":\"user.customerqualifier\",\"qualifier\":\""+qualifier+"\",\"value\":"+value+"}";
		SendHTTPMessage("json", fieldString, "newuser");
	}
    #endregion

    #region Sidetasks + Quests
    public void SendMSG_claimQuestReward(int userQuestDailyID, System.Action<ServerObj_Response> processedCallback = null)
	{
        Dictionary<string, object> keyVals = new Dictionary<string, object>();

        // The daily quest id is sent as a number.
        keyVals.Add("cmd",                          "quest.claimRewards");
		keyVals.Add("userQuestDailyID",             userQuestDailyID);

		string fieldString = GenerateSendJson(keyVals);

		SendHTTPMessage("json", fieldString, "quest", processedCallback);
	}

	public void SendMSG_getDailyQuests(System.Action<ServerObj_Response> processedCallback = null)
	{
		// Only the command is sent, without a loading indicator.
		string fieldString = GenerateSendJson(
            new Dictionary<string, object> {
	            { "cmd", "quest.getDailyQuests" }
            });

		SendHTTPMessage("json", fieldString, "quest", processedCallback, false);
	}

	public void SendMSG_devForceGetDailyQuests(System.Action<ServerObj_Response> processedCallback = null)
	{
	}

	public void SendMSG_setDailyGoalProgress(GoalProgressObj[] questProgress, System.Action<ServerObj_Response> processedCallback = null)
	{
        Dictionary<string, object> keyVals = new Dictionary<string, object>();

		keyVals.Add("cmd",  "quest.setProgress");
		// The array of GoalProgressObj is written as a list of objects with userQuestDailyID and
		// progress.
		keyVals.Add("quests", questProgress);

		string fieldString = GenerateSendJson(keyVals);
		
		SendHTTPMessage("json", fieldString, "quest", processedCallback);
	}
	#endregion

	#region Support/Feedback

	public void SendMSG_feedback(string message, string platform, string model, string os, System.Action<ServerObj_Response> processedCallback = null)
	{
		Dictionary<string, object> keyVals = new Dictionary<string, object>();
		
		// Device details and the message text are sent together in one request.
		keyVals.Add("cmd", "village.feedback");
		keyVals.Add("platform", 	platform);
		keyVals.Add("model", 		model);
		keyVals.Add("os", 			os);
        keyVals.Add("message", 		message);

		string fieldString = GenerateSendJson(keyVals);
		
		SendHTTPMessage("json", fieldString, "support", processedCallback);
	}
	#endregion

	#region Gacha (Summoning)

	public void SendMSG_villageSummon(string summonKeyID, int q, System.Action<ServerObj_Response> processedCallback = null)
	{
        // summonKeyID is sent as a string and q as a number.
        Dictionary<string, object> keyVals = new Dictionary<string, object>
        {
	        { "cmd", "village.summon" },
	        { "summonKeyID", summonKeyID },
	        { "q", q }
        };

        string fieldString = GenerateSendJson(keyVals);
        SendHTTPMessage("json", fieldString, "summon", processedCallback);
    }

	#endregion

	#region PVP ZONE

	public void SendMSG_pvpGetBrawl(System.Action<ServerObj_Response> processedCallback = null)
	{
		// Only the command is sent.
		string fieldString = GenerateSendJson(new Dictionary<string, object>{ { "cmd", "pvp.getBrawl" } });
		SendHTTPMessage("json", fieldString, "getBrawl", processedCallback);
	}

	public void SendMSG_getEndedBrawl(System.Action<ServerObj_Response> processedCallback = null)
	{
		// Only the command is sent, for the brawl that has ended.
		string fieldString = GenerateSendJson(new Dictionary<string, object>{ { "cmd", "pvp.getEndedBrawl" } });
		SendHTTPMessage("json", fieldString, "getEndedBrawl", processedCallback);
	}

	#endregion
	
    public void SendMSG_villageGetTime(System.Action<ServerObj_Response> processedCallback = null)
	{
		// No loading indicator is shown for time requests.
		string fieldString = GenerateSendJson(new Dictionary<string, object>{ { "cmd", "village.getTime" } });
        SendHTTPMessage("json", fieldString, "getTime", processedCallback, false);
    }

    #region Side Quest

    public void SendMSG_getSideQuests(System.Action<ServerObj_Response> processedCallback = null)
	{
		// Only the command is sent, without a loading indicator.
		string fieldString = GenerateSendJson(new Dictionary<string, object>
		{
			{ "cmd", "quest.getSideQuests" }
		});
		SendHTTPMessage("json", fieldString, "sideQuestGet", processedCallback, false);
	}
    #endregion

    #region Events

    // === Start Challenge Event ===

    public void SendMSG_eventCollectChallengeEventBattleRewards(string challengeBattleID, System.Action<ServerObj_Response> processedCallback = null)
    {
        // challengeBattleID is sent as a string.
        string fieldString = GenerateSendJson(new Dictionary<string, object>
        {
            { "cmd", "event.collectChallengeEventBattleRewards" },
            { "challengeBattleID", challengeBattleID }
        });

        SendHTTPMessage("json", fieldString, "challengeEvent", processedCallback);
    }

    // === End Challenge Event ===

    // === Start Shared ===

    public void SendMSG_eventGetProgressionEventProgress(string progressionEventID, System.Action<ProgressionEventProgress> callback)
    {
        // The event id travels under eventID.
        string fieldString = GenerateSendJson(new Dictionary<string, object>
        {
            {"cmd", "event.getProgressForEvent"},
            {"eventID", progressionEventID}
        });

        // Wraps the caller's callback. On success the returned progress is first stored on the
        // current user. The caller then receives only the progress object, or null when the
        // response itself is null.
        System.Action<ServerObj_Response> processedCallback =
            (ServerObj_Response response) =>
            {
                if (response != null && response.success && response.progressionEventProgress != null)
                {
                    BlitzHelper.currentUser.UpdateProgressionEventProgress(response.progressionEventProgress);
                }

                if (callback != null)
                {
                    callback(response != null ? response.progressionEventProgress : null);
                }
            };

        SendHTTPMessage("json", fieldString, "event.getProgressForEvent", processedCallback);
    }

    public void SendMSG_eventCollectProgressionReward(string eventID, string goalID, System.Action<ServerObj_Response> processedCallback)
    {
        // Both ids are sent as strings.
        string fieldString = GenerateSendJson(new Dictionary<string, object>
        {
            {"cmd", "event.collectProgressionEventReward"},
            {"eventID", eventID},
            {"goalID", goalID}
        });

        SendHTTPMessage("json", fieldString, "event.collectProgressionEventReward", processedCallback);
    }

    public void SendMSG_devAddProgressionEventProgress(int progress, System.Action<ServerObj_Response> processedCallback)
    {
        // progress travels under progressAmount.
        string fieldString = GenerateSendJson(new Dictionary<string, object>
        {
            {"cmd", "dev.addProgressionEventProgress"},
            {"progressAmount", progress}
        });

        SendHTTPMessage("json", fieldString, "devAddProgressionEventProgress", processedCallback);
    }

    // === End Shared ===

    #endregion

    public void SendMSG_getPlayerProfile(int playerID, System.Action<PlayerProfile> processedCallback)
    {
        // The requested player's id travels under targetUserID.
        string fieldString = GenerateSendJson(new Dictionary<string, object>
        {
            {"cmd", "user.getProfile" },
            {"targetUserID", playerID }
        });

        // The caller receives a PlayerProfile built from the response only on success; failed or
        // unparsed responses give null. Nothing runs when no callback was given.
        System.Action<ServerObj_Response> serverCallback = (ServerObj_Response response) =>
        {
            if (processedCallback != null)
            {
                if (response != null && response.success)
                {
                    processedCallback(new PlayerProfile(response, playerID));
                }
                else
                {
                    processedCallback(null);
                }
            }
        };

        SendHTTPMessage("json", fieldString, "getprofile", serverCallback);

    }


	public void SendMSG_changeUserNameWithCost(string newUserName, System.Action<ServerObj_Response> processedCallback)
	{
        string fieldString = GenerateSendJson(new Dictionary<string, object>
        {
            {"cmd", "user.changeNameWithCost" },
            {"userName", newUserName }
        });

        // On success the currency is updated from the response before the caller's callback runs,
        // so the callback sees the new balance.
        System.Action<ServerObj_Response> serverCallback = (ServerObj_Response response) =>
        {
            if (response != null && response.success && response.currency != null)
            {
                CurrencyManager.updateCurrency(response.currency, "changename");
            }

            if (processedCallback != null)
            {
                processedCallback(response);
            }
        };

        SendHTTPMessage("json", fieldString, "changename", serverCallback);
    }

	public void SendMSG_changeAvatar(int avatarID, System.Action<ServerObj_Response> processedCallback)
	{
		// The avatar id travels under classID.
		string fieldString = GenerateSendJson(new Dictionary<string, object>
		{
			{"cmd", "user.changeAvatar" },
			{"classID", avatarID}
		});
		
		SendHTTPMessage("json", fieldString, "changeavatar", processedCallback);
		
	}

    #region Tiered Gacha

    public void SendMSG_BuyTieredGacha(string id, int position, System.Action<ServerObj_Response> processedCallback)
    {
        // id travels as tiered_gacha_id, together with the chosen position.
        string fieldString = GenerateSendJson(new Dictionary<string, object>
        {
            {"cmd", "event.openTieredGacha" },
            {"tiered_gacha_id", id},
            {"position", position}
        });

        SendHTTPMessage("json", fieldString, "BuyTieredGacha", processedCallback);
    }
    #endregion
    #region Steal Token
    public void SendMSG_stealTokenPVE(
        int attackerUnitID,
        string battleEnemyID,
        string battleOverKey,
        Action<ServerObj_Response> processedCallback
        )
    {
        // Like the other steal-token calls, this is sent without a loading indicator.
        string fieldString = GenerateSendJson(new Dictionary<string, object> {
                { "cmd", "battle.stealTokenPVE" },
                { "attackerUnitID", attackerUnitID },
                { "battleEnemyID", battleEnemyID },
                { "battleOverKey", battleOverKey }
            });

        SendHTTPMessage("json", fieldString, "stealTokenPVE", processedCallback, false);
    }
    public void SendMSG_stealTokenPVP(
        int attackerUnitID,
        int targetUnitID,
        int pvpID,
        int opponentUserID,
        Action<ServerObj_Response> processedCallback
        )
    {
        // The PVP match and opponent identify where the token is taken from.
        string fieldString = GenerateSendJson(new Dictionary<string, object> {
                { "cmd", "pvp.stealTokenPVP" },
                { "attackerUnitID", attackerUnitID },
                { "targetUnitID", targetUnitID },
                { "pvpID", pvpID },
                { "opponentUserID", opponentUserID }
            });

        SendHTTPMessage("json", fieldString, "stealTokenPVP", processedCallback, false);
    }

    public void SendMSG_stealTokenDraftDungeon(
        int attackerUnitID,
        string targetCharacterID,
        Action<ServerObj_Response> processedCallback
        )
    {
        // targetCharacterID is sent as a string.
        string fieldString = GenerateSendJson(new Dictionary<string, object> {
                { "cmd", "dungeon.stealTokenDraftDungeon" },
                { "attackerUnitID", attackerUnitID },
                { "targetCharacterID", targetCharacterID }
            });

        SendHTTPMessage("json", fieldString, "stealTokenDraftDungeon", processedCallback, false);
    }

    public void SendMSG_stealTokenTournamentEvent(
        int opponentUserID,
        int attackerUnitID,
        int targetUnitID,
        Action<ServerObj_Response> processedCallback
        )
    {
        // opponentUserID is the first parameter here, but key order does not matter in a JSON
        // object.
        string fieldString = GenerateSendJson(new Dictionary<string, object> {
                { "cmd", "tournament.stealToken" },
                { "attackerUnitID", attackerUnitID },
                { "targetUnitID", targetUnitID },
                { "opponentUserID", opponentUserID }
            });

        SendHTTPMessage("json", fieldString, "stealTokenTournamentEvent", processedCallback, false);
    }

    #endregion
    #region Dev

    public void SendMSG_devEndBrawl()
    {
        // Sent with no callback and no loading indicator.
        string fieldString = GenerateSendJson(new Dictionary<string, object> { { "cmd", "dev.endBrawl" } });
        SendHTTPMessage("json", fieldString, "endBrawl", null, false);
    }
    #endregion
    #region Side Quests

    public void SendMSG_getSideQuestsToPickFrom(System.Action<ServerObj_Response> processedCallback = null)
    {
        // Only the command is sent, without a loading indicator.
        string fieldString = GenerateSendJson(new Dictionary<string, object>
        {
            { "cmd", "quest.getSideQuestsToPickFrom" }
        });
        SendHTTPMessage("json", fieldString, "sideQuestPick", processedCallback, false);
    }

    public void SendMSG_refreshQuestsToPickFrom(System.Action<ServerObj_Response> processedCallback = null)
    {
        // Only the command is sent, without a loading indicator.
        string fieldString = GenerateSendJson(new Dictionary<string, object>
        {
            { "cmd", "quest.refreshSideQuests" }
        });
        SendHTTPMessage("json", fieldString, "sideQuestRefresh", processedCallback, false);
    }

    public void SendMSG_acceptSideQuest(int userSideQuestID, int[] unitIDs, float totalPower, int slot, System.Action<ServerObj_Response> processedCallback = null)
    {
        // unitIDs is written as an array, and totalPower as a JSON number with its fraction.
        string fieldString = GenerateSendJson(new Dictionary<string, object>
        {
            { "cmd", "quest.acceptSideQuest"},
            { "userSideQuestID", userSideQuestID },
            { "unitIDs", unitIDs },
            { "slot", slot },
            { "totalPower", totalPower}
        });
        SendHTTPMessage("json", fieldString, "sideQuestAccept", processedCallback, false);
    }

    public void SendMSG_hurrySideQuest(int userSideQuestID, System.Action<ServerObj_Response> processedCallback = null)
    {
        // Sends only the side quest id.
        string fieldString = GenerateSendJson(new Dictionary<string, object>
        {
            { "cmd", "quest.hurrySideQuest"},
            { "userSideQuestID", userSideQuestID }
        });
        SendHTTPMessage("json", fieldString, "sideQuestHurry", processedCallback, false);
    }

    public void SendMSG_completeSideQuest(int userSideQuestID, System.Action<ServerObj_Response> processedCallback = null)
    {

        // Sends only the side quest id.
        string fieldString = GenerateSendJson(new Dictionary<string, object>
        {
            { "cmd", "quest.completeSideQuest"},
            { "userSideQuestID", userSideQuestID }
        });
        SendHTTPMessage("json", fieldString, "sideQuestComplete", processedCallback, false);
    }

    public void SendMSG_collectSideQuest(int userSideQuestID, System.Action<ServerObj_Response> processedCallback = null)
    {

        // Sends only the side quest id.
        string fieldString = GenerateSendJson(new Dictionary<string, object>
        {
            { "cmd", "quest.collectSideQuest"},
            { "userSideQuestID", userSideQuestID }
        });
        SendHTTPMessage("json", fieldString, "sideQuestCollect", processedCallback, false);
    }

    #endregion

    public void SendMSG_getDailyHerosTest(System.Action<ServerObj_Response> processedCallback = null)
    {
        // Only the command is sent, under the source label devtool.
        string fieldString = GenerateSendJson(new Dictionary<string, object>
        {
            { "cmd", "store.getDailyHerosTest" }
        });
        SendHTTPMessage("json", fieldString, "devtool", processedCallback, false);
    }

    #region Draft Dungeon

    public void SendMSG_draftDungeonBattleStart(int week, int floorIndex, int battleIndex, List<DungeonUnit> units, System.Action<ServerObj_Response> processedCallback = null)
    {
        // The DungeonUnit list is written by Json.NET from each unit's members.
        string fieldString = GenerateSendJson(new Dictionary<string, object>
        {
            { "cmd", "dungeon.battleStart"},
            { "week", week },
            { "floorIndex", floorIndex },
            { "battleIndex", battleIndex },
            { "usingUnits", units }
            
        });
        SendHTTPMessage("json", fieldString, "battleStart", processedCallback, true);
    }

    public void SendMSG_draftDungeonBattleEnd(int week, int floorIndex, int battleIndex, bool win, List<DungeonUnit> units, System.Action<ServerObj_Response> processedCallback = null)
    {
        // win goes out as JSON true or false, because GenerateSendJson does not use BoolConverter;
        // SendMSG_pvpEndMatch sends 1 or 0 instead.
        string fieldString = GenerateSendJson(new Dictionary<string, object>
        {
            { "cmd", "dungeon.battleOver"},
            { "week", week },
            { "floorIndex", floorIndex },
            { "battleIndex", battleIndex },
            { "win", win },
            { "usingUnits", units }
        });
        SendHTTPMessage("json", fieldString, "battleOver", processedCallback, true);
    }

    public void SendMSG_draftDungeonClaimReward(int week, System.Action<ServerObj_Response> processedCallback = null)
    {
        // week selects which dungeon week the reward comes from.
        string fieldString = GenerateSendJson(new Dictionary<string, object>
        {
            { "cmd", "dungeon.claimFloorReward" },
            { "week", week }
        });
        SendHTTPMessage("json", fieldString, "claimFloorReward", processedCallback, true);
    }

    public void SendMSG_draftDungeonClaimWeeklyReward(int week, System.Action<ServerObj_Response> processedCallback = null)
    {
        string fieldString = GenerateSendJson(new Dictionary<string, object>
        {
            { "cmd", "dungeon.claimWeeklyReward" },
            { "week", week }
        });
        SendHTTPMessage("json", fieldString, "claimWeeklyReward", processedCallback, true);
    }

    public void SendMSG_draftDungeonReset(int week, System.Action<ServerObj_Response> processedCallback = null)
    {
        // Sends only the week.
        string fieldString = GenerateSendJson(new Dictionary<string, object>
        {
            { "cmd", "dungeon.resetDungeon" },
            { "week", week }
        });
        SendHTTPMessage("json", fieldString, "resetDungeon", processedCallback, true);
    }

    public void SendMSG_draftDungeonStartOver(int week, System.Action<ServerObj_Response> processedCallback = null)
    {
        string fieldString = GenerateSendJson(new Dictionary<string, object>
        {
            { "cmd", "dungeon.startOver" },
            { "week", week }
        });
        SendHTTPMessage("json", fieldString, "startOver", processedCallback, true);
    }

    public void SendMSG_draftDungeonGetInfo(int week, Action<ServerObj_Response> processedCallback = null)
    {
        // Sends only the week, with the loading indicator allowed.
        string fieldString = GenerateSendJson(new Dictionary<string, object>
        {
            {"cmd", "dungeon.getDungeonInfo" },
            {"week", week }
        });

        SendHTTPMessage("json", fieldString, "getDungeonInfo", processedCallback, true);
    }

    public void SendMSG_draftDungeonNewWeek(int week, Action<ServerObj_Response> processedCallback = null)
    {
        // Same payload shape as SendMSG_draftDungeonGetInfo, with a different command.
        string fieldString = GenerateSendJson(new Dictionary<string, object>
        {
            {"cmd", "dungeon.getNewDungeonInfo" },
            {"week", week }
        });

        SendHTTPMessage("json", fieldString, "getNewDungeonInfo", processedCallback, true);
    }

    public void SendMSG_draftDungeonSetEndTime(int week, int seconds, Action<ServerObj_Response> processedCallback = null)
    {
        // seconds travels under leftSecs.
        string fieldString = GenerateSendJson(new Dictionary<string, object>
        {
            { "cmd", "dungeon.setEndTime"},
            { "week", week },
            { "leftSecs", seconds }
        });

        SendHTTPMessage("json", fieldString, "setEndTime", processedCallback, true);
    }

    #endregion

    #region Ocelot Challenge (Promo Heros)

    public void SendMSG_eventRollHeroDie(int dieType, int heroSlot, int[] currentHeroes, Action<ServerObj_Response> processedCallback = null)
    {
        // dieType travels as usedItemID, and currentHeroes as the array selectedUnitIDs.
        string fieldString = GenerateSendJson(new Dictionary<string, object>
        {
            { "cmd", "event.diceRollHero" },
            { "usedItemID", dieType },
            { "slot", heroSlot },
            { "selectedUnitIDs", currentHeroes }
        });

        SendHTTPMessage("json", fieldString, "diceRollHero", processedCallback, true);
    }

    public void SendMSG_eventClearRolledHeroes(Action<ServerObj_Response> processedCallback = null)
    {
        // Only the command is sent.
        string fieldString = GenerateSendJson(new Dictionary<string, object>
        {
            { "cmd", "event.clearRolledHeroes" }
        });

        SendHTTPMessage("json", fieldString, "clearRolledHeroes", processedCallback, true);
    }

    public void SendMSG_eventClearRolledHeroSlot(int slot, Action<ServerObj_Response> processedCallback = null)
    {
        // Sends only the slot to clear.
        string fieldString = GenerateSendJson(new Dictionary<string, object>
        {
            { "cmd", "event.clearRolledHeroSlot" },
            { "slot", slot }
        });

        SendHTTPMessage("json", fieldString, "clearRolledHeroSlot", processedCallback, true);
    }
    #endregion
    #region Generate JSON

    /// <summary>
    /// Indented output adds line breaks and spaces but carries the same data as compact JSON. No
    /// converters are passed, so booleans are written as true or false and enums as numbers.
    /// </summary>
    private string GenerateSendJson(Dictionary<string, object> keyVals)
	{
        return JsonConvert.SerializeObject(keyVals, Formatting.Indented);
	}

    #endregion
    
    #region Receive MSG (return data from server > auto callback set in SendHTTPMessage calls)

    /// <summary>
    /// Runs once per request after the last attempt succeeded. It decrypts and parses the body and
    /// then chooses between three paths: success goes to the response handler, an unsuccessful
    /// reply goes to the caller or a popup, and an unparseable one to a popup plus null callbacks.
    /// </summary>
    private void WWWResponseReceived(UnityWebRequest www, string source, Action<string> callback = null, Action<ServerObj_Response> processedCallback = null)
	{
		callTimer = -1;

		// Text of the response
		string responseSensitive = DownloadHandlerBuffer.GetContent(www);

		// An empty body skips decryption and falls through to parsing, which fails and shows the
		// disconnect popup.
		if (!System.String.IsNullOrEmpty(responseSensitive))
		{
            // The body is decrypted only when it carries an ivBase64 header, so plain replies
            // still parse.
            string ivHeader = www.GetResponseHeader("ivBase64");
            if (ivHeader != null)
            {
                try
                {
                    responseSensitive = BouncyCastleDecrypt(responseSensitive, ivHeader);
                } catch (Exception E)
                {
                    Debug.LogError("<color=green>[SERVER MANAGER]<-- </color> could not decrypt " + source + ": " + responseSensitive + "\nerror: " + E);
                    // Setting the body to null sends this response down the parse-failure path
                    // below.
                    responseSensitive = null;
                }
            }

            // Every [] becomes null. Because null values are ignored, those fields keep their
            // defaults instead of receiving empty arrays.
            if (!System.String.IsNullOrEmpty(responseSensitive))
                responseSensitive = responseSensitive.Replace("[]", "null");
        }

		// BoolConverter accepts 1/0 booleans, and StringEnumConverter lets enums be read from
		// their names.
		JsonSerializerSettings serializerSettings = new JsonSerializerSettings();
		serializerSettings.Converters.Add(new BoolConverter());
		serializerSettings.Converters.Add(new StringEnumConverter());
		// ignores null values
		serializerSettings.NullValueHandling = NullValueHandling.Ignore;
		ServerObj_Response serv = null;
	   
		try
		{
			// A null body throws here. An empty body gives null, so the rawJson assignment below
			// throws instead. Either way, execution ends up in the catch block.
			serv = JsonConvert.DeserializeObject<ServerObj_Response>(responseSensitive, serializerSettings);
			// Keeps the full text on the response for later use.
			serv.rawJson = responseSensitive;
		}
		catch (Exception e)
		{
            if(string.IsNullOrEmpty(responseSensitive))
            {
                Debug.LogError("<color=green>[SERVER MANAGER]<-- </color> could not parse " + source + ": (null)" + "\nerror: " + e);
            }
            else
            {
                // Logs the body when it has content, and (null) when it is only whitespace.
                Debug.LogError("<color=green>[SERVER MANAGER]<-- </color> could not parse " + source + ": " + (!string.IsNullOrEmpty(responseSensitive.Trim()) ? responseSensitive : "(null)") + "\nerror: " + e);
            }
            

            // The disconnect popup offers only a game restart.
            PopupManager.Instance().NewOkayPopup(ScriptLocalization.TXT_SCRIPTS_Connection_Issue,
				ScriptLocalization.TXT_SCRIPTS_Connection_YouHaveBeenDisconnected,
				delegate
				{
					StartSceneManager.RestartGame();
				});

            // Both callbacks receive null after the popup is queued, so callers must handle a null
            // response.
            if (callback != null)
				callback(null);

			if (processedCallback != null)
				processedCallback(null);
			return;
		}

		// Only a response whose success flag is set continues on to the response handler.
		if (serv != null && serv.success)
			Debug.Log("<color=green>[SERVER MANAGER]<-- </color> response " + source + ": " + responseSensitive + " err: " + www.error);
		else
		{
			// A caller that passed a raw-text callback handles the failure itself. It receives the
			// raw text, no popup appears, and processedCallback is not called.
			if (callback != null)
				callback(responseSensitive);
			else
			{
				Debug.LogError("<color=green>[SERVER MANAGER]<-- </color> response " + source + ": " + responseSensitive + " err: " + www.error);
		   
				// Without a raw-text callback, processedCallback receives the unsuccessful
				// response before the restart popup is shown.
				if (processedCallback != null)
					processedCallback(serv);
				  
				PopupManager.Instance().NewOkayPopup(ScriptLocalization.TXT_SCRIPTS_Connection_Disconnected,
				ScriptLocalization.TXT_SCRIPTS_Connection_YouHaveBeenDisconnected,
				delegate
				{
					StartSceneManager.RestartGame();
				});
			}
			// Failed responses never reach the response handler.
			return;
		}

        // Process the response
		m_serverResponder.ProcessWWWResponse(source, responseSensitive, serv, callback, processedCallback);
	}
	#endregion

    #region Time Check

    /// <summary>
    /// Callback for the server time refresh requested when focus returns.
    /// </summary>
    void OnServerTimeUpdated()
    {
        // Does nothing when the app has not gone to the background while logged in.
        if(m_LostFocusTimestamp != null)
        {
            var currentTime = DBTimeHelper.GetCurrentDBTimestamp();

            // Time away, in the units of the DB timestamps.
            var focusDelta = currentTime - (long)m_LostFocusTimestamp;

            // The threshold comes from GSProperties. The battle value replaces the village value
            // while BattleManager.Instance() is not null.
            long reloadThreshold = GSProperties.ByIdAsInt("game reload time in village");

            if (BattleManager.Instance() != null)
            {
                reloadThreshold = GSProperties.ByIdAsInt("game reload time in battle");
            }

            // Example: with a threshold of 600, a gap of 600 or 900 restarts the game, and a gap
            // of 599 does not.
            if (focusDelta >= reloadThreshold)
            {
                Debug.Log("Resetting game due to time away");
                StartSceneManager.RestartGame();
            }
        }
    }

    #endregion
    #region Guild

    /// <summary>
    /// Sends a request to the server to create a guild.
    /// Processes itemized response in processedCallback
    /// </summary>
    /// <param name="guild"></param>
    /// <param name="processedCallback"></param>
    public void SendMSG_GuildCreateOrJoin(Guild guild, Action<ServerObj_Response> processedCallback = null)
    {
        // Needs a guild with a non-empty name; otherwise it only logs and sends nothing. The
        // command sent is always guild.create.
        if (guild != null && !string.IsNullOrEmpty(guild.guildInfo.name))
        {
	        string fieldString = GenerateSendJson(new Dictionary<string, object>
	        {
	            { "cmd", "guild.create" },
	            { "name", guild.guildInfo.name },
	            { "guildType", guild.guildInfo.guildType },
	            { "description", guild.guildInfo.description },
	            { "language", guild.guildInfo.language },
	            { "flag", guild.guildInfo.flag },
	            { "flagColour", guild.guildInfo.flagColour },
	            { "minPlayerLevel", guild.guildInfo.minPlayerLevel },
                { "titanID", guild.guildInfo.guildTitanID}
	        });
            SendHTTPMessage("json", fieldString, "guildCreate", processedCallback);
        }
        else
        {
            Debug.LogError("Error creating or joining guild, the guild object or name passed in is null!");
        }
    }

    /// <summary>
    /// Gets the guild's information; the booleans select which parts to fetch.
    /// </summary>
    public void SendMSG_GuildGetInfo(bool logs, bool members, bool chat, bool gifts, System.Action<ServerObj_Response> processedCallback = null)
    {
        // Each flag is sent as a JSON boolean and selects which part of the guild data the server
        // returns.
        string fieldString = GenerateSendJson(new Dictionary<string, object>
        {
            { "cmd", "guild.getGuildInfo" },
            { "getActivityLog", logs },
            { "getMembers", members },
            { "getChat", chat },
            { "getGifts", gifts}
        });

        SendHTTPMessage("json", fieldString, "guild.getGuildInfo", processedCallback);
    }

    /// <summary>
    /// Shares a provided event with guild members.
    /// </summary>
    /// <param name="message"></param>
    /// <param name="processedCallback"></param>
    public void SendMSG_ShareEvent(string message, string loc, Action<ServerObj_Response> processedCallback = null)
    {
        // The message text travels as messageParam and loc as messageLoc.
        string fieldString = GenerateSendJson(new Dictionary<string, object>
        {
            { "cmd", "guild.shareActivity" },
            { "messageParam", message },
            {"messageLoc", loc}
        });

        SendHTTPMessage("json", fieldString, "guild.shareActivity", processedCallback);
    }

    public void SendMSG_GuildGetActivityLogs(Action<ServerObj_Response> processedCallback = null)
    {
        // Only the command is sent.
        string fieldString = GenerateSendJson(new Dictionary<string, object>
        {
            { "cmd", "guild.getActivityLog" }
        });

        SendHTTPMessage("json", fieldString, "guild.getActivityLog", processedCallback);
    }
    
    public void SendMSG_GuildGetOtherGuildInfo(int guildID, bool members, System.Action<ServerObj_Response> processedCallback = null)
    {
        // guildID selects the other guild, and members asks for its member list.
        string fieldString = GenerateSendJson(new Dictionary<string, object>
        {
            { "cmd", "guild.getOtherGuildInfo" },
            {"guildID", guildID },
            { "getMembers", members }
        });

        SendHTTPMessage("json", fieldString, "guild.getOtherGuildInfo", processedCallback);
    }

    public void SendMSG_GuildJoinOpenGuild(int guildID, System.Action<ServerObj_Response> processedCallback = null)
    {
        // Sends the id of the open guild to join.
        string fieldString = GenerateSendJson(new Dictionary<string, object>
        {
            { "cmd", "guild.joinOpenGuild" },
            { "guildID", guildID }
        });

        SendHTTPMessage("json", fieldString, "guild.joinOpenGuild", processedCallback);
    }

    public void SendMSG_GuildKickUser(int userID, System.Action<ServerObj_Response> processedCallback = null)
    {
        // Sends the id of the user to remove from the guild.
        string fieldString = GenerateSendJson(new Dictionary<string, object>
        {
            { "cmd", "guild.kickUser" },
            { "userID", userID }
        });

        SendHTTPMessage("json", fieldString, "guild.kickUser", processedCallback);
    }

    public void SendMSG_GuildLeave(System.Action<ServerObj_Response> processedCallback = null)
    {
        // Only the command is sent.
        string fieldString = GenerateSendJson(new Dictionary<string, object>
        {
            { "cmd", "guild.leave" }
        });

        SendHTTPMessage("json", fieldString, "guild.leave", processedCallback);
    }

    public void SendMSG_GuildJoinRequest(int guildID, System.Action<ServerObj_Response> processedCallback = null)
    {
        // Sends the id of the guild to ask to join.
        string fieldString = GenerateSendJson(new Dictionary<string, object>
        {
            { "cmd", "guild.guildJoinRequest" },
            { "guildID", guildID }
        });

        SendHTTPMessage("json", fieldString, "guild.guildJoinRequest", processedCallback);
    }

    public void SendMSG_GuildAcceptJoinRequest(long requestID, System.Action<ServerObj_Response> processedCallback = null)
    {
        // requestID is a long, sent as a JSON number.
        string fieldString = GenerateSendJson(new Dictionary<string, object>
        {
            { "cmd", "guild.acceptJoinRequest" },
            { "requestID", requestID }
        });

        SendHTTPMessage("json", fieldString, "guild.acceptJoinRequest", processedCallback);
    }

    public void SendMSG_GuildRejectJoinRequest(long requestID, System.Action<ServerObj_Response> processedCallback = null)
    {
        // Same payload as the accept request, with the command guild.rejectJoinRequest.
        string fieldString = GenerateSendJson(new Dictionary<string, object>
        {
            { "cmd", "guild.rejectJoinRequest" },
            { "requestID", requestID }
        });

        SendHTTPMessage("json", fieldString, "guild.rejectJoinRequest", processedCallback);
    }

    public void SendMSG_GuildAdjustRank(int userID, int rank, System.Action<ServerObj_Response> processedCallback = null)
    {
        // rank travels under newRank.
        string fieldString = GenerateSendJson(new Dictionary<string, object>
        {
            { "cmd", "guild.adjustRank" },
            { "userID", userID },
            { "newRank", rank }
        });

        SendHTTPMessage("json", fieldString, "guild.adjustRank", processedCallback);
    }

    public void SendMSG_GuildUnlockTitan(int ID, System.Action<ServerObj_Response> processedCallback = null)
    {
        // The titan id travels under titanID.
        string fieldString = GenerateSendJson(new Dictionary<string, object>
        {
            { "cmd", "guild.unlockTitan" },
            { "titanID", ID }
        });

        SendHTTPMessage("json", fieldString, "guild.unlockTitan", processedCallback);
    }

    public void SendMSG_GuildBrowse(System.Action<ServerObj_Response> processedCallback = null)
    {
        // Only the command is sent.
        string fieldString = GenerateSendJson(new Dictionary<string, object>
        {
            { "cmd", "guild_list.browse"}
        });

        SendHTTPMessage("json", fieldString, "guild_list.browse", processedCallback);
    }

    public void SendMSG_GuildEdit(Guild guild, System.Action<ServerObj_Response> processedCallback = null)
    {
        // Needs a guild with a non-empty name, as SendMSG_GuildCreateOrJoin does.
        if (guild != null && !string.IsNullOrEmpty(guild.guildInfo.name))
        {
            Dictionary<string, object> keyValues = new Dictionary<string, object>();
            keyValues.Add("cmd", "guild.modifyGuildData");

            // Each field is compared with the current user's guild, and only changed fields are
            // added. Name and flagColour are never sent, so a request with no changes carries only
            // cmd.
            if (guild.guildInfo.guildType != BlitzHelper.currentUser.guild.guildInfo.guildType)
            {
                keyValues.Add("guildType", guild.guildInfo.guildType);
            }

            if (guild.guildInfo.description != BlitzHelper.currentUser.guild.guildInfo.description)
            {
                keyValues.Add("description", guild.guildInfo.description);
            }

            if (guild.guildInfo.language != BlitzHelper.currentUser.guild.guildInfo.language)
            {
                keyValues.Add("language", guild.guildInfo.language);
            }

            if (guild.guildInfo.flag != BlitzHelper.currentUser.guild.guildInfo.flag)
            {
                keyValues.Add("flag", guild.guildInfo.flag);
            }

            if (guild.guildInfo.minPlayerLevel != BlitzHelper.currentUser.guild.guildInfo.minPlayerLevel)
            {
                keyValues.Add("minPlayerLevel", guild.guildInfo.minPlayerLevel);
            }

            if (guild.guildInfo.guildTitanID != BlitzHelper.currentUser.guild.guildInfo.guildTitanID)
            {
                keyValues.Add("titanID", guild.guildInfo.guildTitanID);
            } 

            string fieldString = GenerateSendJson(keyValues);
            // Logs the generated JSON as a warning before sending.
            Debug.LogWarning("[EDITGUILD TEST] string: " + fieldString);

            SendHTTPMessage("json", fieldString, "guildEdit", processedCallback);
        }
        else
        {
            Debug.LogError("Error Editing guild, the guild object or name passed in is null!");
        }
    }
    #region Chat

    public void SendMSG_GuildSendChat(string message, System.Action<ServerObj_Response> processedCallback = null)
    {
        // A null or empty message returns without a request and without calling the callback.
        if (string.IsNullOrEmpty(message))
            return;

        string fieldString = GenerateSendJson(new Dictionary<string, object>
        {
            { "cmd", "guild_chat.sendMsg" },
            { "msg", message }
        });

        SendHTTPMessage("json", fieldString, "guild_chat.sendMsg", processedCallback);
    }

    public void SendMSG_GuildGetLatestChat(int lastID, int guildID, System.Action<ServerObj_Response> processedCallback = null)
    {
        // lastID travels as lastMsgID and is sent with the guild id.
        string fieldString = GenerateSendJson(new Dictionary<string, object>
        {
            { "cmd", "guild_chat.getMsgs" },
            {"lastMsgID", lastID },
            {"guildID", guildID}
        });

        SendHTTPMessage("json", fieldString, "guild_chat.getMsgs", processedCallback);
    }

    public void SendMSG_GuildSearch(string name, System.Action<ServerObj_Response> processedCallback = null)
    {
        // The search text travels under nameSearch.
        string fieldString = GenerateSendJson(new Dictionary<string, object>
        {
            { "cmd", "guild_list.search"},
            {"nameSearch", name}
        });

        SendHTTPMessage("json", fieldString, "guild_list.search", processedCallback);
    }

    #endregion
    #region Guild Titans

    public void SendMSG_GuildOpenChest(int titanExp, int titanID, System.Action<ServerObj_Response> processedCallback = null)
    {
        // Sends the titan id and the titan experience value.
        string fieldString = GenerateSendJson(new Dictionary<string, object>
        {
            { "cmd", "guild.openChest" },
            {"titanID", titanID },
            { "titanExp", titanExp}
        });

        SendHTTPMessage("json", fieldString, "guild.openChest", processedCallback);
    }

    #endregion

    public void SendMSG_TransferLeadership(System.Action<ServerObj_Response> processedCallback = null)
    {
        // Only the command is sent.
        string fieldString = GenerateSendJson(new Dictionary<string, object>
        {
            { "cmd", "guild.transferLeadership" }
        });

        SendHTTPMessage("json", fieldString, "guild.transferLeadership", processedCallback);
    }
    #endregion
    #region Tournament Event

    public void SendMSG_GetTournamentEventInfo(System.Action<ServerObj_Response> processedCallback = null)
    {
        string fieldString = GenerateSendJson(new Dictionary<string, object>
        {
            { "cmd", "tournament.getEventInfo" }
        });

        // Routed through OnGetTournamentInfo, so TournamentEvent.currentState is updated before
        // the caller's callback runs.
        SendHTTPMessage("json", fieldString, "tournament.getEventInfo", (ServerObj_Response resp) => { OnGetTournamentInfo(resp, processedCallback); });
    }

    void OnGetTournamentInfo(ServerObj_Response resp, System.Action<ServerObj_Response> processedCallback)
    {
        // Stores the tournament state from the response, then passes the same response on to the
        // caller.
        TournamentEvent.currentState = resp.tournamentEvent;
        if (processedCallback != null)
            processedCallback(resp);
    }

    public void SendMSG_GetPersonalLeaderboard(int startIndex, int endIndex, System.Action<ServerObj_Response> processedCallback = null)
    {
        // startIndex and endIndex are passed to the server unchanged.
        string fieldString = GenerateSendJson(new Dictionary<string, object>
        {
            { "cmd", "tournament.getPersonalLeaderboard" },
            {"startIndex", startIndex },
            {"endIndex", endIndex}
        });

        SendHTTPMessage("json", fieldString, "tournament.getPersonalLeaderboard", processedCallback);
    }

    public void SendMSG_GetGuildLeaderboard(int startIndex, int endIndex, System.Action<ServerObj_Response> processedCallback = null)
    {
        // Same range fields as the personal leaderboard, with a guild command.
        string fieldString = GenerateSendJson(new Dictionary<string, object>
        {
            { "cmd", "tournament.getGuildLeaderboard" },
            {"startIndex", startIndex },
            {"endIndex", endIndex}
        });

        SendHTTPMessage("json", fieldString, "tournament.getGuildLeaderboard", processedCallback);
    }

    public void SendMSG_GetEventPlayerLeaderboardAtUserRange(string eventID, System.Action<ServerObj_Response> processedCallback = null)
    {
        // Only the event id is sent; there is no range.
        string fieldString = GenerateSendJson(new Dictionary<string, object>
        {
            { "cmd", "event.getLeaderboardInUserRange" },
            {"eventID", eventID}
        });

        SendHTTPMessage("json", fieldString, "event.getLeaderboardInUserRange", processedCallback);
    }

    public void SendMSG_GetEventGuildLeaderboardAtUserRange(string eventID, System.Action<ServerObj_Response> processedCallback = null)
    {
        // Only the event id is sent, for the guild leaderboard.
        string fieldString = GenerateSendJson(new Dictionary<string, object>
        {
            { "cmd", "event.getLeaderboardGuildInUserRange" },
            {"eventID", eventID}
        });

        SendHTTPMessage("json", fieldString, "event.getLeaderboardGuildInUserRange", processedCallback);
    }

    public void SendMSG_GetEventPlayerLeaderboard(string eventID, int startIndex, System.Action<ServerObj_Response> processedCallback = null)
    {
        // eventID and startIndex select the page; no end index is sent.
        string fieldString = GenerateSendJson(new Dictionary<string, object>
        {
            { "cmd", "event.getLeaderboard" },
            {"eventID", eventID},
            {"startIndex", startIndex }
        });

        SendHTTPMessage("json", fieldString, "event.getLeaderboard", processedCallback);
    }

    public void SendMSG_GetEventGuildLeaderboard(string eventID, int startIndex, System.Action<ServerObj_Response> processedCallback = null)
    {
        // Same fields as the player leaderboard page, with a guild command.
        string fieldString = GenerateSendJson(new Dictionary<string, object>
        {
            { "cmd", "event.getLeaderboardGuild" },
            {"eventID", eventID},
            {"startIndex", startIndex }
        });

        SendHTTPMessage("json", fieldString, "event.getLeaderboardGuild", processedCallback);
    }

    public void SendMSG_GetEventPointsForGuildUsers(string eventID, int guildID, System.Action<ServerObj_Response> processedCallback = null)
    {
        // Sends both the event and the guild whose members' points are requested.
        string fieldString = GenerateSendJson(new Dictionary<string, object>
        {
            { "cmd", "event.getGuildUserPoints" },
            {"eventID", eventID },
            {"guildID", guildID }
        });

        SendHTTPMessage("json", fieldString, "event.getGuildUserPoints", processedCallback);
    }

    public void SendMSG_TournamentCollectPersonalReward(System.Action<ServerObj_Response> processedCallback = null)
    {
        // Only the command is sent.
        string fieldString = GenerateSendJson(new Dictionary<string, object>
        {
            { "cmd", "tournament.collectPersonalReward" }
        });

        SendHTTPMessage("json", fieldString, "tournament.collectPersonalReward", processedCallback);
    }

    public void SendMSG_TournamentCollectGuildReward(System.Action<ServerObj_Response> processedCallback = null)
    {
        // Only the command is sent.
        string fieldString = GenerateSendJson(new Dictionary<string, object>
        {
            { "cmd", "tournament.collectGuildReward" }
        });

        SendHTTPMessage("json", fieldString, "tournament.collectGuildReward", processedCallback);
    }

    public void SendMSG_GetLeaderboardRanking(string eventID, System.Action<ServerObj_Response> processedCallback = null)
    {
        // Sends only the event id.
        string fieldString = GenerateSendJson(new Dictionary<string, object>
        {
            { "cmd", "event.getLeaderboardRanking" },
            { "eventID", eventID }
        });

        SendHTTPMessage("json", fieldString, "event.getLeaderboardRanking", processedCallback);
    }

    public void SendMSG_GetLeaderboardUserAndGuildPoints(string eventID, System.Action<ServerObj_Response> processedCallback = null)
    {
        // Sends only the event id.
        string fieldString = GenerateSendJson(new Dictionary<string, object>
        {
            { "cmd", "event.getLeaderboardPointsAndRank" },
            { "eventID", eventID }
        });

        SendHTTPMessage("json", fieldString, "event.getLeaderboardPointsAndRank", processedCallback);
    }

    public void SendMSG_CollectPersonalLeaderboardReward(string eventID, System.Action<ServerObj_Response> processedCallback = null)
    {
        // Sends only the event id.
        string fieldString = GenerateSendJson(new Dictionary<string, object>
        {
            { "cmd", "event.collectPersonalLeaderboardReward" },
            { "eventID", eventID }
        });

        SendHTTPMessage("json", fieldString, "event.collectPersonalLeaderboardReward", processedCallback);
    }

    public void SendMSG_CollectGuildLeaderboardReward(string eventID, System.Action<ServerObj_Response> processedCallback = null)
    {
        // Sends only the event id.
        string fieldString = GenerateSendJson(new Dictionary<string, object>
        {
            { "cmd", "event.collectGuildLeaderboardReward" },
            { "eventID", eventID }
        });

        SendHTTPMessage("json", fieldString, "event.collectGuildLeaderboardReward", processedCallback);
    }

    public void SendMSG_tournamentGetOpponent(System.Action<ServerObj_Response> processedCallback = null)
    {
        // Only the command is sent.
        string fieldString = GenerateSendJson(new Dictionary<string, object>
        {
            { "cmd", "tournament.getOpponent" }
        });

        SendHTTPMessage("json", fieldString, "tournament.getOpponent", processedCallback);
    }

    public void SendMSG_tournamentStartMatch(int opponentID, List<int> defenderIDs, System.Action<ServerObj_Response> processedCallback = null)
    {
        // defenderIDs is written as a JSON array.
        string fieldString = GenerateSendJson(new Dictionary<string, object>
        {
            { "cmd", "tournament.startMatch" },
            {"opponentID", opponentID },
            {"defenderIDs", defenderIDs }
        });

        SendHTTPMessage("json", fieldString, "tournament.startMatch", processedCallback);
    }

    public void SendMSG_tournamentEndMatch(int opponentID, bool won, int kills, System.Action<ServerObj_Response> processedCallback = null)
    {
        // won goes out as JSON true or false, and kills as a number.
        string fieldString = GenerateSendJson(new Dictionary<string, object>
        {
            { "cmd", "tournament.endMatch" },
            {"opponentID", opponentID},
            {"won", won },
            {"kills", kills}
        });

        SendHTTPMessage("json", fieldString, "tournament.endMatch", processedCallback);
    }
    #endregion
    #region Personal Events (Event Banners, Cosmetic four stars etc)
    public void SendMSG_GetPersonalEventSchedule(string personalEventID, System.Action<ServerObj_Response> processedCallback = null)
    {
        // Sends the personal event id under the source label getPersonalEvents.
        string fieldString = GenerateSendJson(new Dictionary<string, object>
        {
            { "cmd", "village.getPersonalEventSchedule" },
            {"personalEventID", personalEventID }
        });

        SendHTTPMessage("json", fieldString, "getPersonalEvents", processedCallback);
    }
	#endregion
}
