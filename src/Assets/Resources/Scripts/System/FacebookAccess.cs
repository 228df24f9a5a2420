/*
 * Logs in to Facebook with the public profile permission. The outcome is stored in result and also
 * passed to an optional callback. On success the Facebook user id goes to Status before the result
 * is set.
 */
using System;
using UnityEngine;

/// <summary>
/// Facebook 連携
/// </summary>
public class FacebookAccess : MonoBehaviour
{
	public enum Result
	{
		None,
		LoginFailed,
		Failed,
		Overlapped,
		LogIn,
		Inherited,
		Cancelled,
	}

	public Result result { get; private set; }

	public void Login(Action<Result> callback)
	{
		FB.Login("public_profile", (FBResult fbResult) =>
		{
			if (FB.IsLoggedIn)
			{
				Status.instance.ConnectFacebook(FB.UserId);
				result = Result.LogIn;
			}
			else
			{
				// Still logged out with no error text counts as the player cancelling. Any error
				// text counts as a failed login.
				result = string.IsNullOrEmpty(fbResult.Error) ? Result.Cancelled : Result.LoginFailed;
			}
			if (callback != null)
			{
				callback(result);
			}
		});
	}
}
