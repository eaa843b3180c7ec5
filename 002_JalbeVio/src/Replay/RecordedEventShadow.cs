/*
 * Replays a shadow's visibility: the stored value is cast to bool and passed to the ShadowScript
 * when the event is applied.
 */
namespace JalbeVio.Replay
{
    using JalbeVio.Graphics;

    public class RecordedEventShadow : RecordedEventBase
    {
        private ShadowScript m_ShadowScript;
        private object m_Active;

        public RecordedEventShadow(ShadowScript shadowScript, object data, RecorderManager recorderManager, ReplayManager replayManager)
            : base(recorderManager, replayManager)
        {
            m_ShadowScript = shadowScript;
            m_Active = data;
        }

        public override void ApplyImportantAction()
        {
            base.ApplyImportantAction();

            // A null value applies nothing; any other value must be a boxed bool or the cast
            // throws.
            if (m_Active != null)
            {
                m_ShadowScript.DisplayShadow((bool)m_Active);
            }
        }

        public override void PrepareFirstRecord()
        {
            base.PrepareFirstRecord();

            // Runs after the base preparation and turns off the script's RecordEventForReplay
            // flag.
            m_ShadowScript.RecordEventForReplay = false;
        }
    }
}
