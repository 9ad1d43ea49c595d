using System.Collections;
using System.Collections.Specialized;

namespace Automation.Core.TaskModel.CommandModel
{
    /// <summary>One step of a task.</summary>
    public interface ICommand
    {
        /// <summary>Catalogue id of the command.</summary>
        string Id { get; }
        /// <summary>Catalogue id of the chosen action of the command.</summary>
        string Action { get; }
        string Name { get; set; }
        string Group { get; set; }
        /// <summary>Parameter name to value, in the catalogue's order; a missing name reads null.</summary>
        OrderedDictionary Parameters { get; }
        bool IsDisabled { get; set; }
        bool HasBreakPoint { get; set; }
        bool HasSnapPoint { get; set; }
        bool HasHook { get; set; }
        void SetParameter(string name, object value);
        ICommand Clone();
    }

    public class Command : ICommand
    {
        private OrderedDictionary parameters = new OrderedDictionary();

        public Command(string id, string action)
        {
            Id = id;
            Action = action;
        }

        public string Id { get; private set; }
        public string Action { get; private set; }
        public string Name { get; set; }
        public string Group { get; set; }
        public OrderedDictionary Parameters { get { return parameters; } }
        public bool IsDisabled { get; set; }
        public bool HasBreakPoint { get; set; }
        public bool HasSnapPoint { get; set; }
        public bool HasHook { get; set; }

        public void SetParameter(string name, object value)
        {
            parameters[name] = value;
        }

        public ICommand Clone()
        {
            var copy = (Command)MemberwiseClone();
            copy.parameters = new OrderedDictionary();
            foreach (DictionaryEntry p in parameters) copy.parameters.Add(p.Key, p.Value);
            return copy;
        }
    }
}
