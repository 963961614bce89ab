/*
 * Pairs a table name with a field name in a mutable holder; the constructor takes both, but
 * neither it nor the setters reject null or empty strings.
 */
namespace PelmeDor.Synchronisation
{
        public class FieldInfo
        {
                private string tableName;
                public string TableName
                {
                        get { return tableName; }
                        set { tableName = value; }
                }

                private string fieldName;
                public string FieldName
                {
                        get { return fieldName; }
                        set { fieldName = value; }
                }

                /// <summary>
                /// Either value can still be replaced later through its setter.
                /// </summary>
                public FieldInfo(string tableName, string fieldName)
                {
                        TableName = tableName;
                        FieldName = fieldName;
                }
        }
}
