namespace NationalInstruments.Controls
{
    /// <summary>
    /// One IO name a provider offers: the list shows Text, and the selection stores Value.
    /// </summary>
    public class IONameControlResource
    {
        /// <summary>
        /// Text and Value both start as the name, and the resource starts enabled.
        /// </summary>
        public IONameControlResource(string name)
        {
            Text = name;
            Value = name;
        }

        public string Text { get; set; }

        public string Value { get; set; }

        public string Category { get; set; }

        public bool Enabled { get; set; } = true;
    }
}
