using System;

namespace VelneNo.Common
{
	/// <summary>
	/// A listener that is told when an INotify source changes.
	/// </summary>
	public interface INotifier
	{
		void Notification(object sender, EventArgs e);
	}

	/// <summary>
	/// A source of change notifications.
	/// </summary>
	public interface INotify
	{
		void AddNotifier(INotifier sender);
		void RemoveNotifier(INotifier sender);
	}

	/// <summary>
	/// Nestable suspension of updates: Update runs when the last EndUpdate balances the first
	/// BeginUpdate.
	/// </summary>
	public interface IUpdate
	{
		int BeginUpdate();
		int EndUpdate();
		int DisableUpdate();
		int EnableUpdate();
		void Update();
		int UpdateCount { get; }
	}
}
