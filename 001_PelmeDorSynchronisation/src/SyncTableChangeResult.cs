/*
 * Gathers the per-record change results for one entity; the list field starts empty, so callers
 * can add to it directly.
 */
using System.Collections.Generic;

namespace PelmeDor.Synchronisation
{
	public class SyncTableChangeResult
	{
		#region Members

		private string _entityName;

		#endregion //Members

		#region Public Properties

		public string EntityName
		{
			get { return _entityName; }
			set { _entityName = value; }
		}

		public List<SyncRecordChangeResult> RecordChangeResults = new List<SyncRecordChangeResult>();

		#endregion //Public Properties
	}
}
