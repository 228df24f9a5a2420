/*
 * Wraps Unity's Debug logging so that calls at each level are compiled out unless ENABLE_LOG,
 * ENABLE_LOG_WARNING or ENABLE_LOG_ERROR is defined.
 */
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

/// <summary>
/// ログ出力クラス
/// </summary>
public static class AppDebug
{
	[Conditional( "ENABLE_LOG" )]
	public static void Log( object obj )
	{
		Debug.Log( obj );
	}

	[Conditional( "ENABLE_LOG_WARNING" )]
	public static void LogWarning( object obj )
	{
		Debug.LogWarning( obj );
	}

	[Conditional( "ENABLE_LOG_ERROR" )]
	public static void LogError( object obj )
	{
		Debug.LogError( obj );
	}
}
