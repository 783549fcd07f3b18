/*
 * Caches one RoutedUICommand per name for an owner type, so repeated requests for a name return
 * the same instance that bindings match.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace PellaRa.BridaRa.View.Commons.Util
{
    /// <summary>The named commands of one owner type, each made once and then handed out again.</summary>
    public class UICommandHelper
    {
        private readonly Type ownerType;
        private readonly Dictionary<string, RoutedUICommand> commands = new Dictionary<string, RoutedUICommand>();

        public UICommandHelper(Type ownerType)
        {
            this.ownerType = ownerType;
        }

        public RoutedUICommand GetCommand(string name)
        {
            RoutedUICommand command;
            if (!commands.TryGetValue(name, out command))
            {
                // The name doubles as the command's text and name, under the owner type given at
                // construction.
                command = new RoutedUICommand(name, name, ownerType);
                commands.Add(name, command);
            }
            return command;
        }
    }
}
