/*
 * Sends server requests one at a time. Request adds to a static list and sends only when the list
 * was empty, raising the connecting counter and turning off touch input. Success parses the
 * response into Data_server and copies its status fields into the static properties. It then
 * either moves to the start screen on newer master data, or handles special codes, or passes the
 * result on. It finishes by removing the head and sending the next request, or by re-enabling
 * input once the list is empty. An empty body or a null result shows an alert whose button resends
 * the head request, which stays in the list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using MiniJSON;
using UnityEngine;
using Beldarel;


public class ServerAccess
{
	public static ulong code { get; private set; }
	public static string code_message { get; private set; }
	public static byte code_status { get; private set; }
	public static ulong maintenance { get; private set; }
	public static string app_version { get; private set; }
	public static string next_app_version { get; private set; }
	public static int master_version { get; private set; }
	static ServerAccess accessNow = null;
	static List<ServerAccess> instanceList = new List<ServerAccess>();
	string url;
	/// <summary>
	/// Appended to the text before hashing in CheckSum.
	/// </summary>
	string checkKey = "abc";
	Dictionary<string, object> hash;
	Action<object> onSuccess;
	Action<string> onFailed;
	static Action aar;

	public static void Request( string url, Dictionary<string, object> hash, Action<object> success, Action<string> failed = null )
	{
		var s = new ServerAccess();
		s.url = url;
		s.hash = hash;
		s.onSuccess = success;
		s.onFailed = failed;
		instanceList.Add( s );
		if( instanceList.Count == 1 ) {
			accessNow = s;
			s.localRequest();
			InputEnable( false );
		}
	}

	void localRequest()
	{
		// The base URL comes from GAME_SERVER_URL, with a fixed fallback. The relative url is
		// appended directly, so the base must end with a slash.
		var full_url = ( Environment.GetEnvironmentVariable( "GAME_SERVER_URL" ) ?? "https://game-server.example/" ) + url;
		Server.Request( full_url, hash, Success, Failed, true, true, string.Empty );
	}

	void Success( WWW www )
	{
		if( string.IsNullOrEmpty( www.text ) ) {
			FailedAndRetry();
			return;
		}
		var json = Json.Deserialize( www.text ) as Dictionary<string, object>;
		var data = new Data_server( json );
		code = data.code;
		code_message = data.code_message;
		code_status = data.code_status;
		maintenance = data.maintenance;
		app_version = data.app_version;
		next_app_version = data.next_app_version;
		master_version = data.master_version;
		// A stored masterVersion of -1 skips this check. Otherwise, newer master data from the
		// server leads to the start screen unless it is already loaded. Clearing the list drops
		// pending requests, and the method returns before the usual head removal.
		if( Status.instance.masterVersion != -1 && master_version > Status.instance.masterVersion ) {
			const int updateScene = Scene.StartScreen;
			if( Application.loadedLevel != updateScene ) {
				SoundManager.StopBGM( DralaVanFade.GetFadeSpeed() );
				instanceList.Clear();
				Connecting.ResetCount();
				DralaVanFade.StartFadeOut( () => LoadingManager.LoadLevel( updateScene ), 0.25f );
				return;
			}
		}
		// Code dispatch: 901 and 1040 only show the message; 902 shows the store prompt; 998 goes
		// to maintenance; any other nonzero code goes to onFailed; 0 delivers the result.
		if( data.code == 901 ) {
			Alert.show( string.Empty, data.code_message, null );
		} else if( data.code == 902 ) {
			VersionError( data );
		} else if( data.code == 998 ) {
			const int maintenanceScene = Scene.Maintenance;
			Maintenance.text = data.code_message;
			// When the maintenance scene is already loaded, the code falls through to normal
			// completion so the queue keeps moving.
			if( Application.loadedLevel != maintenanceScene ) {
				DralaVanFade.StartFadeOut( () => LoadingManager.LoadLevel( maintenanceScene ), 0.25f );
				SoundManager.StopBGM( DralaVanFade.GetFadeSpeed() );
				instanceList.Clear();
				Connecting.ResetCount();
				return;
			}
		} else if ( data.code == 1040 ) {
			Alert.show( string.Empty, data.code_message, null );
		} else if( data.code != 0 ) {
			if( onFailed != null ) {
				onFailed( data.code_message );
			}
		} else {
			if( data.result == null ) {
				FailedAndRetry();
				return;
			}
			if( onSuccess != null ) {
				onSuccess( data.result );
			}
		}
		instanceList.RemoveAt( 0 );
		if( instanceList.Count == 0 ) {
			InputEnable( true );
			accessNow = null;
		} else {
			// The accessNow comparison stops the request already in flight from being sent twice.
			if( accessNow != instanceList[ 0 ] ) {
				accessNow = instanceList[ 0 ];
				instanceList[ 0 ].localRequest();
			}
		}
	}

	/// <summary>
	/// Each call to InputEnable(false) raises the connecting counter and each call with true lowers
	/// it, so the two calls must stay paired.
	/// </summary>
	static void InputEnable( bool enable )
	{
		if( enable ) {
			Connecting.MinusCount();
		} else {
			Connecting.PlusCount( 0.5f );
		}
		var cam = GameObject.FindObjectOfType<UICamera>();
		if( cam != null ) {
			cam.useTouch = enable;
		}
	}

	/// <summary>
	/// Appends checkKey, hashes the UTF-8 bytes with MD5 and returns the 16-byte digest as 32
	/// lowercase hex characters.
	/// </summary>
	string CheckSum( string checkText )
	{
		string checkSum = string.Empty;

		checkText += checkKey;
		byte[] bytes = System.Text.Encoding.UTF8.GetBytes( checkText );

		using( MD5 md5 = MD5.Create() ) {
			byte[] hashBytes = md5.ComputeHash( bytes );
			// byte型配列を16進数文字列に変換
			StringBuilder buffer = new StringBuilder( hashBytes.Length * 2 );
			foreach( byte hashByte in hashBytes ) {
				buffer.Append( hashByte.ToString( "x2" ) );
			}
			checkSum = buffer.ToString();
		}
		return checkSum;
	}

	void VersionError( Data_server last_data )
	{
		Alert.show( string.Empty, last_data.code_message, () => {
			var data = new Data_base( last_data.result );
			var url = Data.GetString( data, "market_url", null );
			StoreUpdate.goToStore( url );
		});
	}

	/// <summary>
	/// Shows the failure alert and only completes after the button is tapped. The request stays at
	/// the head of the list.
	/// </summary>
	IEnumerator Failed( string error )
	{
		bool isok = false;
		Alert.show( string.Empty, "接続に失敗しました\n回線の良いところでプレイしてください", () => { isok = true; } );
		while( !isok ) { yield return null; }
	}

	void FailedAndRetry()
	{
		// The button resends the current head request, so a retry keeps the queue order.
		Alert.show( string.Empty, "接続に失敗しました", instanceList[ 0 ].localRequest );
	}

	IEnumerator alert( string title, string message, bool silent )
	{
		// With silent true the coroutine ends at once and shows nothing.
		if( silent ) { yield break; }
		bool isok = false;
		Alert.show( title, message, () => { isok = true; } );
		while( !isok ) { yield return null; }
	}
}
