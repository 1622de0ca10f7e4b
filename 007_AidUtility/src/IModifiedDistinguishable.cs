namespace Aid.Utility
{
	/// <summary>
	/// インスタンスの変更状態を管理するオブジェクト。
	/// </summary>
	public interface IModifiedDistinguishable
	{
		/// <summary>
		/// 変更済み状態の場合はtrue
		/// </summary>
		public bool IsModified { get; }
	}

}
