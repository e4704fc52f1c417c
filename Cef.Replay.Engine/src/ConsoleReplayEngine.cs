/*
 * Plays recorded commands by passing each one to a virtual hook for its type. PlayCommand is
 * called by the ReplayEngine timer once per command. It tries every hook in a fixed order with an
 * as-cast, so each hook receives either the command, when the type matches, or null, on which it
 * returns. Subclasses can override the hooks they need, and a command that casts to several types
 * reaches each matching hook in the order listed.
 */
using Cef.Replay.Model;

namespace Cef.Replay.Engine
{
    /// <summary>
    ///  ConsoleReplayEngine class
    /// </summary>
    public class ConsoleReplayEngine : ReplayEngine
    {
        public ConsoleReplayEngine() { }
        /// <summary>
        /// Loads the record through the base Record setter, which snapshots its commands and resets
        /// the play position.
        /// </summary>
        public ConsoleReplayEngine(IRecord record) : base(record) { }

        /// <summary>
        /// The null guard is how each hook skips commands of other types, since PlayCommand passes
        /// it the result of an as-cast.
        /// </summary>
        protected virtual void PlayParameterCommand(ParameterCommand parameterCommand)
        {
            if (parameterCommand == null) { return; }
        }

        protected virtual void PlayDownloadCommand(DownloadCommand downloadCommand)
        {
            if (downloadCommand == null) { return; }
        }

        protected virtual void PlayImageCommand(ImageCommand imageCommand)
        {
            if (imageCommand == null) { return; }

            return;
        }

        protected virtual void PlaySetSelectboxCommand(SelectboxCommand setSelectboxCommand)
        {
            if (setSelectboxCommand == null) { return; }

            if (setSelectboxCommand.X != null) 
            {
                // SelectboxCommand implement clicking on selectbox 
                // while MouseCommand implements clicking on options.
            }
            return;
        }  

        protected virtual void PlayMouseCommand(MouseCommand mouseCommand)
        {
            if (mouseCommand == null) { return; }

            return;

        }

        protected virtual void PlayNavigateCommand(NavigateCommand navigateCommand)
        {
            if (navigateCommand == null) { return; }

            return;
        }

        protected virtual void PlayScreenshotCommand(ScreenshotCommand screenshotCommand)
        {
            if (screenshotCommand == null) { return; }

            return;            

        }

        protected virtual void PlayWindowSizeCommand(WindowSizeCommand windowCommand)
        {
            if (windowCommand == null) { return; }

            return;            

        }

        protected virtual void PlayTypeCharCommand(TypeCharCommand typeCommand)
        {
            if (typeCommand == null) { return; }

            return;            

        }

        protected virtual void PlayTypeTextCommand(TypeTextCommand typeCommand)
        {
            if (typeCommand == null) { return; }

            return;
        }


        protected virtual void PlayCopyTextCommand(CopyTextCommand command)
        {
            if(command==null) {return;}
        }


        protected virtual void PlayPasteTextCommand(PasteTextCommand command)
        {
            if(command==null) {return;}
        } 

        /// <summary>
        /// Runs on the timer's thread-pool thread, between the PlayingCommand and CommandPlayed
        /// events. A WaitCommand never reaches it, because the base class turns it into a delay
        /// instead.
        /// </summary>
        protected override void PlayCommand(IRecordCommand command)
        {
            PlayParameterCommand(command as ParameterCommand);
            PlayDownloadCommand(command as DownloadCommand);
            PlayImageCommand(command as ImageCommand);
            PlaySetSelectboxCommand(command as SelectboxCommand);

            // no need to play a selectbox command as a mouse command
            if (!(command is SelectboxCommand)) { PlayMouseCommand(command as MouseCommand); }

            // Every remaining hook is still called for each command, and only the one whose type
            // matches gets a non-null argument.
            PlayNavigateCommand(command as NavigateCommand);
            PlayScreenshotCommand(command as ScreenshotCommand);
            PlayWindowSizeCommand(command as WindowSizeCommand);
            PlayTypeCharCommand(command as TypeCharCommand);
            PlayTypeTextCommand(command as TypeTextCommand);
            PlayCopyTextCommand(command as CopyTextCommand);
            PlayPasteTextCommand(command as PasteTextCommand);
        }
    }
}
