using System;
using System.Linq;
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
            Assert.Equal(4000, App.StartupBufferLength);
            Assert.Equal("Mode: Continuous", App.Get(() => App.Field<System.Windows.Forms.Label>(main, "modeLabel").Text));
        }

        [Fact]
        public void OtherCardsReadWithTheirOwnTablesAndTheAverageLengthCanChange()
        {
            CFCardSource card = App.Field<CFCardSource>(App.Main, "cfCardSource1");
            try
            {
                // A longer moving average for the open card.
                App.Run(() => card.movingAverageLength = 8);
                // The 3-axis card returns one value for each axis.
                Assert.Equal(3, App.Get(() => card.readData()).Length);

                // The program started with a 2-axis accelerometer, calibration on.
                Environment.SetEnvironmentVariable("HP_CARD_NAME", "2-Axis Accelerometer v1.1");
                CFCardSource.coeff = null;
                // Closing before init_card makes the card open again under the name just set, as
                // the model check below shows.
                App.Run(() => { card.close(); card.init_card(); });
                Assert.Equal(DEVICE_MODEL.ACCE_2_V1, card.card.model);
                Assert.Equal(2, App.Get(() => card.readData()).Length);

                // The mag/accel card takes the 2 g range on its accelerometer channels only.
                Environment.SetEnvironmentVariable("HP_CARD_NAME", "3-Axis Mag/Accel v1.0");
                App.Run(() => { card.close(); card.init_card(); });
                Assert.True(App.Get(() => card.setRange(1)));
                // 1.2 / 2 / 3.3 ≈ 0.1818 goes on the three accelerometer channels, while the other
                // three channels stay at 0.1.
                float g = 1.2f / 2 / 3.3f;
                Assert.Equal(new[] { g, g, g, 0.1f, 0.1f, 0.1f }, card.card.sensitivity);
            }
            finally
            {
                Environment.SetEnvironmentVariable("HP_CARD_NAME", null);
                App.Run(() =>
                {
                    card.movingAverageLength = 4;
                    card.close();
                    card.init_card();
                });
            }
            // Confirms that the finally block restored the startup card.
            Assert.Equal(DEVICE_MODEL.ACCE_3_V1, card.card.model);
        }

        [Fact]
        public void ContinuousRunIntegratesForwardGIntoSpeedAndDistance()
        {
            HandheldPerformer main = App.Main;
            // Rest during zeroing (2 s), then 0.3 g forward: channel 2 reads forward G inverted.
            App.Profile("0 0 1 0\n2.5 0 1 -0.3\n");
            App.ClickDiscarding("modeContMenu", "startBtn");
            // At 100 samples a second, 350 samples is 3.5 s, which covers indices 200 to 300
            // checked below.
            App.Expect(() => App.Field<long>(typeof(HandheldPerformer), "sampleCount") > 350, 15000);
            App.Click("startBtn");
            // Once the button reads Start again, the run has stopped and the arrays no longer
            // change.
            App.Expect(() => App.Get(() => App.Field<System.Windows.Forms.Button>(main, "startBtn").Text) == "Start");

            float[] g = App.Field<float[]>(typeof(HandheldPerformer), "gGdata");
            float[] speed = App.Field<float[]>(typeof(HandheldPerformer), "speedData");
            float[] distance = App.Field<float[]>(typeof(HandheldPerformer), "distanceData");
            // Each 10 ms sample adds 9.80665 m/s² * G to the speed and the speed to the distance:
            // about 2.94 m/s per second at 0.3 g.
            Assert.InRange(g[250], 0.28f, 0.32f);
            // Samples 201 to 300 are the ones added between speed[200] and speed[300], each adding
            // 9.80665 × 0.01 = 0.0980665 m/s per G; 100 × 0.3 × 0.0980665 ≈ 2.94.
            Assert.Equal(g.Skip(201).Take(100).Sum() * 0.0980665f, speed[300] - speed[200], 3);
            // Each sample adds speed × 0.01 s to the distance, over the same window.
            Assert.Equal(speed.Skip(201).Take(100).Sum() * 0.01f, distance[300] - distance[200], 3);
            Assert.InRange(speed[300] - speed[200], 2.7f, 3.1f);
            Assert.NotEqual("0.0", App.Get(() => App.Field<System.Windows.Forms.Label>(main, "speedValueLabel").Text));
        }
    }
}
