/*
 * Pairs a column name with the direction it syncs in, and filters arrays of these pairs into the
 * column names that take part in an upload or a download. Both public helpers share one private
 * filter.
 */
using System.Collections.Generic;

namespace PelmeDor.Synchronisation
{
	public class SyncColumnInfo
	{
		private string _columnName;
		private SyncDirection _syncDirection;
		
		public string ColumnName
		{
			get { return _columnName; }
			set { _columnName = value; }
		}

		public SyncDirection SyncDirection
		{
			get { return _syncDirection; }
			set { _syncDirection = value; }
		}

		#region Constructors

		public SyncColumnInfo()
		{
		}

		public SyncColumnInfo(string columnName)
		{
			ColumnName = columnName;
		}

		public SyncColumnInfo(string columnName, SyncDirection syncDirection)
		{
			this.ColumnName = columnName;
			this.SyncDirection = syncDirection;
		}

		#endregion //Constructors

		#region Static helpers

		public static string[] GetColumnNamesForUpload(SyncColumnInfo[] columns)
		{
			return GetColumnNamesForUploadOrDownload(columns, SyncDirection.Upload);
		}

		public static string[] GetColumnNamesForDownload(SyncColumnInfo[] columns)
		{
			return GetColumnNamesForUploadOrDownload(columns, SyncDirection.Download);
		}

		private static string[] GetColumnNamesForUploadOrDownload(SyncColumnInfo[] columns, SyncDirection syncDirection)
		{
			List<string> columnNames = new List<string>();

			foreach (SyncColumnInfo column in columns)
			{
				// A BiDirectional column matches either direction, so it appears in both the
				// upload and the download list. Input order and duplicate names are kept, and a
				// null array or element throws on access.
				if (column.SyncDirection == syncDirection || column.SyncDirection == SyncDirection.BiDirectional)
					columnNames.Add(column.ColumnName);
			}

			return columnNames.ToArray();
		}

		#endregion //Static helpers
	}
}
