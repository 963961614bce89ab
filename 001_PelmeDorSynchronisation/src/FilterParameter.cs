namespace PelmeDor.Synchronisation
{
    /// <summary>
    /// A key/value filter that the sync service applies to one entity's download.
    /// </summary>
    public class FilterParameter
    {
        public string EntityName { get; set; }

        public string Key { get; set; }

        public string Value { get; set; }
    }
}
