using System;
using allatro.component;
using Xunit;

namespace allatro.Tests
{
    public class StartupTests
    {
        [Fact]
        public void MainWindowRecognisesTheCardAndSizesBuffersFromShippedSettings()
        {
            HandheldPerformer main = App.Main;
            CFCardSource card = App.Field<CFCardSource>(main, "cfCardSource1");
            Assert.True(card.ready);
            Assert.Equal("3-Axis Accelerometer 1.5/2/4/6g v1.0", card.deviceName);
            // Limits 40 s in the shipped settings.txt: 100 samples a second.
            Assert.Equal(4000, App.Field<float[]>(typeof(HandheldPerformer), "timeStamp").Length);
            Assert.Equal(1.0f, Setting.pitchFactor);
            Assert.Equal("Mode: Continuous", App.Get(() => App.Field<System.Windows.Forms.Label>(main, "modeLabel").Text));
        }

        [Fact]
        public void ContinuousRunIntegratesForwardGIntoSpeedAndDistance()
        {
            HandheldPerformer main = App.Main;
            // Rest during zeroing (2 s), then 0.3 g forward: channel 2 reads forward G inverted.
            App.Profile("0 0 1 0\n2.5 0 1 -0.3\n");
            App.SetField(typeof(HandheldPerformer), "dataStatus", DataStatus.NO_DATA);
            App.Click("modeContMenu");
            App.Click("startBtn");
            Assert.True(App.WaitUntil(() => App.Field<long>(typeof(HandheldPerformer), "sampleCount") > 350, 15000));
            App.Click("startBtn");
            Assert.True(App.WaitUntil(() => App.Get(() => App.Field<System.Windows.Forms.Button>(main, "startBtn").Text) == "Start"));

            float[] speed = App.Field<float[]>(typeof(HandheldPerformer), "speedData");
            float[] distance = App.Field<float[]>(typeof(HandheldPerformer), "distanceData");
            // Acceleration 0.3 g = 2.94 m/s per second once the filters have settled.
            Assert.InRange(speed[300] - speed[200], 2.85f, 3.0f);
            Assert.InRange(distance[300] - distance[200], 0.01f * (speed[200] + speed[300]) / 2 * 100 - 0.2f,
                0.01f * (speed[200] + speed[300]) / 2 * 100 + 0.2f);
            Assert.NotEqual("0.0", App.Get(() => App.Field<System.Windows.Forms.Label>(main, "speedValueLabel").Text));
        }
    }
}
