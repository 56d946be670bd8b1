using System;

namespace Act.Outlook.API.Services.Integration
{
    public interface ICoreCommandService
    {
        event EventHandler<CoreCommandArgs> OnInvokeCoreCommand;

        void InvokeCoreCommand(object sender, string commandName);
    }
}
