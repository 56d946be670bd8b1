/*
 * Turns a command name into a CoreCommandArgs and raises OnInvokeCoreCommand with it, passing the
 * caller's sender through; with no subscriber attached the call does nothing.
 */
using System;

namespace Act.Outlook.API.Services.Integration
{
    public class CoreCommandService : ICoreCommandService
    {
        public event EventHandler<CoreCommandArgs> OnInvokeCoreCommand;


        public void InvokeCoreCommand(object sender, string commandName)
        {
            var args = new CoreCommandArgs(commandName);

            if (OnInvokeCoreCommand != null)
            {
                OnInvokeCoreCommand(sender, args);
            }
        }
    }

    public class CoreCommandArgs : EventArgs
    {
        public string CommandName { get; set; }

        public CoreCommandArgs(string commandName)
        {
            this.CommandName = commandName;
        }
    }
}
