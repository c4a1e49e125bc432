    /// <summary>
    /// Holds a display string and an arbitrary value for a list control; ToString returns Text, so
    /// the control shows Text while callers read Value.
    /// </summary>
    public class ComboboxItem
    {
        private string m_Text;
        private object m_Value;

        public string Text
        {
            get { return m_Text; }
            set { m_Text = value; }
        }

        public object Value
        {
            get { return m_Value; }
            set { m_Value = value; }
        }

        public override string ToString()
        {
            return Text;
        }
    }
