using System.Windows;
using System.Windows.Threading;
using Microsoft.Xna.Framework;


namespace VoiceNotes
{
    /// <summary>
    /// XNA audio (Microphone, DynamicSoundEffectInstance) only raises its events when
    /// FrameworkDispatcher.Update is called, so a Silverlight app has to call it on a timer.
    /// </summary>
    public class XnaFrameworkDispatcherService : IApplicationService
    {
        private DispatcherTimer timer;
        public XnaFrameworkDispatcherService()
        {
            // A timer used to trigger the XNA FrameworkDispatcher
            timer = new DispatcherTimer();
            // TicksPerSecond / 30 is about 33 ms, so updates run roughly 30 times a second.
            timer.Interval = System.TimeSpan.FromTicks(System.TimeSpan.TicksPerSecond / 30);
            timer.Tick += new System.EventHandler(frameworkDispatcherTimer_Tick);

            // Tells the FrameworkDispatcher to update the SoundEffect queues
            // and event handling within the Microphone
            FrameworkDispatcher.Update();
        }

        // Calls FrameworkDispatcher.Update(), forcing the queued async events to
        // be dispatched to their proper handlers: Buffer complete events
        // for the DynamicSoundEffect class, and Buffer ready events for the
        // Microphone class.
        private void frameworkDispatcherTimer_Tick(object sender, System.EventArgs args)
        {
            FrameworkDispatcher.Update();
        }

        /// <summary>
        /// The timer runs only while the application service is active.
        /// </summary>
        void IApplicationService.StartService(ApplicationServiceContext context)
        {
            timer.Start();
        }

        void IApplicationService.StopService()
        {
            timer.Stop();
        }
    }
}
