namespace Taldaria.Client
{
    /// <summary>
    /// One toolbar function of a transaction form: its name (the fun row's name, sent to the
    /// server as the function code) and its type (refresh, query, insert, update, delete, proc,
    /// print or custom), which chooses the form's handler.
    /// </summary>
    public class TrCommand
    {
        public object Form;
        public string Name;
        public string Type;

        public TrCommand(object form, string name, string type)
        {
            Form = form;
            Name = name;
            Type = type;
        }
    }
}
