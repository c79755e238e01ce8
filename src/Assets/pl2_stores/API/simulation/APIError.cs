/*
 * Holds an error body from the server API and maps its error code string onto a Type value. The
 * mapping is recomputed on every read of type, and status and message play no part in it.
 */
using System;

namespace PRISAREN.API
{
	[Serializable]
	public class APIError
	{
		public enum Type
		{
			UsernameTaken,
			AuthenticationNotAuthorized,
			AuthenticationAccessTokenExpired,
			AuthenticationInvalidPassword,
			AuthenticationUserAlreadyExists,
			ServerError
		}

		public int status;
		public string error;
		public string message;

		public Type type
		{
			get
			{
				// Matching is exact and case-sensitive, so a null, unknown or differently spelled
				// code falls through to ServerError; for example, "Authentication.Expired" gives
				// ServerError.
				switch (this.error)
				{
					case "UsernameTaken":
						return Type.UsernameTaken;
					case "Authentication.NotAuthorized":
						return Type.AuthenticationNotAuthorized;
					case "Authentication.AccessTokenExpired":
						return Type.AuthenticationAccessTokenExpired;
					case "Authentication.InvalidPassword":
						return Type.AuthenticationInvalidPassword;
					case "Authentication.UserAlreadyExists":
						return Type.AuthenticationUserAlreadyExists;
					default:
						return Type.ServerError;
				}
			}
		}
	}
}
