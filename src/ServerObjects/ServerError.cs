namespace ServerObjects
{
	/// <summary>Failure codes a reply's code/errorCode carries.</summary>
	public enum ServerError
	{
		FLARE_EXCEPTION = 1,
		ACCOUNT_SUSPENDED = 2
	}
}
