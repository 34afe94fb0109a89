/*
 * Carries a username and a password, both readonly and marked StringifyIncluded for ToString
 * through AttributesToString, and pairs them with VerifyResponseMapper.
 */
using Backend.UserApi.Attributes;
using Backend.UserApi.Extensions;
using Backend.UserApi.Mappers;

namespace Backend.UserApi.Parameters
{
	/// <summary>
	///  Used to verify provided username and password in the account
	/// </summary>
	public class VerifyParams
	{
		[StringifyIncluded]
		[ParamName("username")]
		public string UserName => userName;

		[StringifyIncluded]
		[ParamName("password")]
		public string Password => password;

		private readonly string userName;
		private readonly string password;

		/// <summary>
		/// Each read of this property builds a new VerifyResponseMapper.
		/// </summary>
		internal static VerifyResponseMapper ResponseMapper => new();

		public VerifyParams(string userName, string password)
		{
			this.userName = userName;
			this.password = password;
		}

		public override string ToString() => this.AttributesToString();
	}
}
