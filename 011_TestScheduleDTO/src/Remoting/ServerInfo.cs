using System;

namespace TestSchedule.DTO.Remoting
{
    /// <summary>
    /// What the sentinel pipe answers (payload of a ServerInfo message): a running TestScheduler's
    /// process id, its two pipe tokens and the full path of the schedule it runs.
    /// </summary>
    public class ServerInfo
    {
        public int PID { get; }
        public Guid NotificationPipeToken { get; }
        public Guid CommandPipeToken { get; }
        public string ScriptFile { get; }

        public ServerInfo(int pid, Guid notificationPipeToken, Guid commandPipeToken, string scriptFile)
        {
            PID = pid;
            NotificationPipeToken = notificationPipeToken;
            CommandPipeToken = commandPipeToken;
            ScriptFile = scriptFile;
        }
    }
}
