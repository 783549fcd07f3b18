namespace PellaRa.BridaRa.Services
{
    /// <summary>When the instrument's buzzer sounds: at the end of a run, on an error, and for how many seconds.</summary>
    public class BuzzerAlarmSetting
    {
        public bool IsAlarmOnFinish { get; set; } = true;
        public bool IsAlarmOnError { get; set; } = true;
        public int AlarmSeconds { get; set; } = 10;
    }

    /// <summary>
    /// Reads and saves the buzzer setting the instrument keeps. While none is connected the last setting read
    /// or saved stands in, and one saved then goes to the instrument when it next connects.
    /// </summary>
    public static class BuzzerAlarmSettingHelper
    {
        static BuzzerAlarmSetting kept = new BuzzerAlarmSetting();
        static bool pending;

        /// <summary>A copy to edit.</summary>
        public static BuzzerAlarmSetting ReadAlarmSetting()
        {
            var pcr = PcrInstrument.Current;
            if (!pending && pcr.IsInstrumentConnected())
            {
                var v = pcr.Command("GET ALARM").Split(' ');
                kept = new BuzzerAlarmSetting { IsAlarmOnFinish = v[0] == "1", IsAlarmOnError = v[1] == "1", AlarmSeconds = int.Parse(v[2]) };
            }
            return new BuzzerAlarmSetting { IsAlarmOnFinish = kept.IsAlarmOnFinish, IsAlarmOnError = kept.IsAlarmOnError, AlarmSeconds = kept.AlarmSeconds };
        }

        public static void SaveAlarmSetting(BuzzerAlarmSetting setting)
        {
            kept = setting;
            pending = true;
            SendPending();
        }

        internal static void SendPending()
        {
            var pcr = PcrInstrument.Current;
            if (!pending || !pcr.IsConnected) return;
            pcr.Command(string.Format("SET ALARM {0} {1} {2}", kept.IsAlarmOnFinish ? 1 : 0, kept.IsAlarmOnError ? 1 : 0, kept.AlarmSeconds));
            pending = false;
        }
    }
}
