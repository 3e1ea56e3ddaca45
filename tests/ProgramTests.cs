/*
 * Drives the program's main window end to end against a simulated bus of devices. Each test plugs
 * devices into a Bus, starts an App around the window, reads or edits controls by their field
 * names through app.Do, and checks the status text, device menu, key grid, benchmark log or the
 * flash the Bus keeps per device. Private members of the ixdeVex form are reached by reflection to
 * press keys, read the benchmark status and raise mouse-up and deactivate events. In each using
 * pair the Bus is made first and disposed last, so devices exist before the window starts and
 * outlive it.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Rrb.Tests
{
    /// <summary>
    /// The program's jobs, driven through its main window as a user drives it.
    /// </summary>
    public class ProgramTests
    {
        /// <summary>
        /// Menu text expected for the First sample device: its name, then its serial in brackets.
        /// The not-found and N/A texts reuse the same bracketed serial.
        /// </summary>
        const string FirstItem = "Bench-First [sn#100000044-F001]";

        /// <summary>
        /// Starts the window with no remembered device, then picks the First device from its menu.
        /// Tests that use it begin from a device chosen by the user rather than one reopened at
        /// start.
        /// </summary>
        static App OpenFirst(Bus bus)
        {
            var app = new App();
            app.Select(Bus.First);
            return app;
        }

        [Fact]
        public void StartListsThePluggedDeviceByNameAndSerial()
        {
            using (var bus = new Bus(Bus.First))
            using (var app = new App())
            {
                // With no remembered device, the one plugged device is listed but none is opened.
                Assert.Equal(new[] { FirstItem }, app.Devices);
                Assert.Equal("No device selected", app.Status);
            }
        }

        [Fact]
        public void StartReopensTheLastDeviceAndChecksIt()
        {
            using (var bus = new Bus(Bus.First, Bus.Economy))
            using (var app = new App(Bus.First))
            {
                Assert.Equal("Ready", app.Status);
                // Single throws unless exactly one menu item is checked, so this also proves no
                // other device is marked.
                Assert.True(app.Do(() => app.Control<ToolStripMenuItem>("_selectDeviceMenuItem").DropDownItems
                    .Cast<ToolStripMenuItem>().Single(i => i.Checked).Text == FirstItem));
            }
        }

        [Fact]
        public void SelectingADeviceShowsItsKeysAndTheTabsOfItsSegment()
        {
            using (var bus = new Bus(Bus.First, Bus.Economy))
            using (var app = OpenFirst(bus))
            {
                // The First device's segment gets three tabs; the Economy device selected below
                // gets only Settings.
                Assert.Equal(new[] { "Settings", "Benchmark", "Sensor" }, app.Tabs);
                Assert.Equal("Bench-First", app.Do(() => app.Control<TextBox>("_setName").Text));
                Assert.True(app.Do(() => app.Control<CheckBox>("_readyLedCb").Checked));
                // Each row is joined as name|key|mode|modifier in the device's key order. None is
                // the modifier text for a key without one.
                Assert.Equal(new[] { "Input Left|a|onDown|None", "Input Right|b|onUp|CTRL", "Input 2|c|Continuous|ALT" },
                    app.Do(() => app.Grid.Rows.Cast<DataGridViewRow>().Select(r => string.Join("|",
                        r.Cells["_colName"].Value, r.Cells["_colKey"].Value, r.Cells["_colMode"].Value, r.Cells["_colModifier"].Value)).ToArray()));
                Assert.Equal("Device version: 1.1.0", app.Do(() => app.Control<ToolStripStatusLabel>("_statusVersionLabel").Text));

                // Selecting another device replaces the tabs and fields rather than adding to
                // them.
                app.Select(Bus.Economy);
                Assert.Equal(new[] { "Settings" }, app.Tabs);
                Assert.Equal("Desk-Economy", app.Do(() => app.Control<TextBox>("_setName").Text));
            }
        }

        [Fact]
        public void DevicesThatCantBeOpenedSayWhy()
        {
            // On an empty bus, the remembered device can't be found, and the status names its
            // serial.
            using (var bus = new Bus())
            using (var app = new App(Bus.First))
                Assert.Equal("RRB not found: [sn#100000044-F001]", app.Status);

            // Configuration version 1 is past what this program supports.
            using (var bus = new Bus())
            {
                // Only the configuration header of the sample changes, so the device is found but
                // refused. The menu then lists it with N/A in place of its name.
                bus.Plug(Bus.First, Bus.Sample(Bus.First).Replace("config 40", "config 41"));
                using (var app = new App(Bus.First))
                {
                    Assert.StartsWith("RRB not supported", app.Status);
                    Assert.Equal(new[] { "N/A [sn#100000044-F001]" }, app.Devices);
                }
            }

            // A key with a modifier that the program can't show (right GUI).
            using (var bus = new Bus())
            {
                // The test only checks that the bracketed error code appears somewhere in the
                // status.
                bus.Plug(Bus.First, Bus.Sample(Bus.First).Replace("keys 00 61 00", "keys 00 61 80"));
                using (var app = new App(Bus.First))
                    Assert.Contains("[Err=0x101]", app.Status);
            }
        }

        [Fact]
        public void StoreSendsTheEditedConfigurationAndShowsWhatTheDeviceHolds()
        {
            using (var bus = new Bus(Bus.First))
            using (var app = OpenFirst(bus))
            {
                app.Do(() =>
                {
                    // Row 1 is the second key, Input Right in the sample.
                    var row = app.Grid.Rows[1].Cells;
                    row["_colKey"].Value = "Q";
                    row["_colMode"].Value = "Continuous";
                    row["_colModifier"].Value = "CTRL+ALT";
                    app.Control<TextBox>("_setName").Text = "Renamed";
                    app.Control<CheckBox>("_readyLedCb").Checked = false;
                });
                app.Click("_storeButton");

                // The window shows what was read back after Store, so these checks pass only if
                // the device kept what was sent.
                Assert.Equal("Ready", app.Status);
                Assert.Equal("Renamed", app.Do(() => app.Control<TextBox>("_setName").Text));
                Assert.Equal("Q|Continuous|CTRL+ALT", app.Do(() => string.Join("|", app.Grid.Rows[1].Cells["_colKey"].Value,
                    app.Grid.Rows[1].Cells["_colMode"].Value, app.Grid.Rows[1].Cells["_colModifier"].Value)));
                // Q is sent with the shift that an upper case letter needs: 0x01 | 0x02 | 0x04.
                Assert.Contains("keys 00 61 00 01 01 51 07 02", bus.Flash(Bus.First));
                // The new name must appear in the flash after the configuration header, compared
                // as the Bus's hex text.
                Assert.Contains("config 40 05 52 65 6E 61 6D 65 64 00", bus.Flash(Bus.First));
                Assert.Contains(" 03 00 00 00", bus.Flash(Bus.First));
            }
        }

        [Fact]
        public void StoreWithAnEmptyNameOrCharacterStoresNothing()
        {
            using (var bus = new Bus(Bus.First))
            using (var app = OpenFirst(bus))
            {
                // A name of only spaces counts as empty.
                app.Do(() => app.Control<TextBox>("_setName").Text = "  ");
                app.Click("_storeButton");

                Assert.Equal("Invalid name.", app.Status);
                // The whole flash still equals the untouched sample, which proves the failed Store
                // wrote nothing.
                Assert.Equal(Bus.Sample(Bus.First), bus.Flash(Bus.First));

                // What a cell cleared by hand holds on Windows.
                app.Do(() => app.Grid.Rows[0].Cells["_colKey"].Value = DBNull.Value);
                app.Click("_storeButton");

                Assert.Equal("Invalid key configuration.", app.Status);
                // The cursor must be back to the arrow even when Store stops on a bad key.
                Assert.Equal(Cursors.Arrow, app.Do(() => app.Form.Cursor));
                Assert.Equal(Bus.Sample(Bus.First), bus.Flash(Bus.First));
            }
        }

        [Fact]
        public void StoreOfAKeyTheDeviceRefusesReportsTheNack()
        {
            // Key 5 is past the device's three keys, so the device answers its SetKey with a NACK.
            using (var bus = new Bus())
            {
                bus.Plug(Bus.First, Bus.Sample(Bus.First).Replace("02 63 04 02", "05 63 04 02"));
                using (var app = OpenFirst(bus))
                {
                    app.Click("_storeButton");
                    // The status starts with the NACK reason and ends with the command that was
                    // refused.
                    Assert.StartsWith("Invalid parameter or prerequisite for the command", app.Status);
                    Assert.EndsWith("+SetKey.", app.Status);
                }
            }
        }

        [Fact]
        public void PressingAMappedKeyWithItsModifierSelectsItsRow()
        {
            using (var bus = new Bus(Bus.First))
            using (var app = OpenFirst(bus))
            {
                // ProcessDialogKey is protected, so it is invoked by reflection on the form. Its
                // result is true when the form handled the key.
                Func<Keys, bool> press = k => app.Do(() => (bool)typeof(ixdeVex.ixdeVex)
                    .GetMethod("ProcessDialogKey", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(app.Form, new object[] { k }));

                // Row 1 maps b with CTRL, so B alone is not handled. With Control the row is
                // selected and its key cell is put in edit mode.
                Assert.False(press(Keys.B));
                Assert.True(press(Keys.B | Keys.Control));
                Assert.Equal(1, app.Do(() => app.Grid.CurrentCell.RowIndex));
                Assert.True(app.Do(() => app.Grid.CurrentCell.OwningColumn.Name == "_colKey" && app.Grid.IsCurrentCellInEditMode));
            }
        }

        /// <summary>
        /// Shows the benchmark tab, clicks the start button and waits until done accepts the log.
        /// busy is passed to WaitFor unchanged; InterruptLongRun sets it while the run is still
        /// going.
        /// </summary>
        static void RunBenchmark(App app, string button, Func<string[], bool> done, bool busy = false)
        {
            app.ShowTab("_benchmarkTab");
            app.Click(button);
            app.WaitFor(() => done(app.Log), "the benchmark's end", busy);
        }

        /// <summary>
        /// Starts the longest run, interrupts it once its thread runs it, and returns the log at its end.
        /// </summary>
        static string[] InterruptLongRun(App app, string button, Action interrupt)
        {
            // Waiting on this private field, not the log, ensures the interrupt comes only after
            // the status reads Running.
            var status = typeof(ixdeVex.ixdeVex).GetField("_benchmarkStatus", BindingFlags.Instance | BindingFlags.NonPublic);
            // 9999 repetitions keep the run going long enough to be interrupted.
            app.Do(() => app.Control<NumericUpDown>("_benchmarkRepetitions").Value = 9999);
            RunBenchmark(app, button, log => status.GetValue(app.Form).ToString() == "Running", true);
            app.Do(interrupt);
            // Ended accepts any of the three closing lines, so each caller checks which failure
            // text appeared.
            app.WaitFor(() => Ended(app.Log), "the benchmark's end");
            return app.Log;
        }

        static bool Ended(string[] log)
        {
            // A run ends with its average on success, a failure line, or a log file error.
            return log.Any(l => l.StartsWith("Average") || l.StartsWith("Benchmark failed") || l.StartsWith("Invalid log"));
        }

        [Fact]
        public void PingBenchmarkListsEachRoundTripAndTheAverageThenClears()
        {
            using (var bus = new Bus(Bus.First))
            using (var app = OpenFirst(bus))
            {
                RunBenchmark(app, "_pingButton", Ended);

                // Ten lines, each a four-digit index starting with 00 and a time with two
                // decimals. The regex pins both formats.
                Assert.Equal(10, app.Log.Count(l => System.Text.RegularExpressions.Regex.IsMatch(l, @"^00\d\d Ping: \d\d\.\d\d ms$")));
                Assert.Equal("Success", app.Status);

                // Clear empties the log after a finished run.
                app.Click("_benchmarkClearButton");
                Assert.Empty(app.Log);
            }
        }

        [Fact]
        public void AbortEndsARunningBenchmark()
        {
            using (var bus = new Bus(Bus.First))
            using (var app = OpenFirst(bus))
            {
                // The abort is raised through the protected OnMouseUp on the abort button, with a
                // left button at 5,5.
                Assert.Contains("Benchmark failed: Aborted.", InterruptLongRun(app, "_pingButton", () =>
                    typeof(Control).GetMethod("OnMouseUp", BindingFlags.Instance | BindingFlags.NonPublic)
                        .Invoke(app.Control<Button>("_benchmarkAbortButton"), new object[] { new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0) })));
            }
        }

        [Fact]
        public void ButtonSimulationTimesEachKeyTheDeviceTypes()
        {
            using (var bus = new Bus(Bus.First))
            using (var app = OpenFirst(bus))
            {
                RunBenchmark(app, "_buttonSymButton", Ended);

                // One line per repetition. The default count gives ten, as in the ping run.
                Assert.Equal(10, app.Log.Count(l => l.Contains(" ButtonSimulation: ")));
                Assert.Equal("Success", app.Status);
            }
        }

        [Fact]
        public void ButtonSimulationEndsWhenTheWindowLosesFocus()
        {
            using (var bus = new Bus(Bus.First))
            using (var app = OpenFirst(bus))
            {
                // OnDeactivate is invoked by reflection so the form acts as if focus left the
                // window mid-run.
                Assert.Contains("Benchmark failed: FocusLost.", InterruptLongRun(app, "_buttonSymButton", () =>
                    typeof(Form).GetMethod("OnDeactivate", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(app.Form, new object[] { EventArgs.Empty })));
            }
        }

        [Fact]
        public void ButtonSimulationWithNoKeyOnTheInputTimesOut()
        {
            // Input 1 has no key, so nothing comes back, as with the loop cable unplugged.
            using (var bus = new Bus())
            {
                bus.Plug(Bus.First, Bus.Sample(Bus.First).Replace("01 62 01 00", "FF FF FF FF"));
                using (var app = OpenFirst(bus))
                {
                    RunBenchmark(app, "_buttonSymButton", Ended);
                    // The timeout is reported as a hint about the loop cable, not as a bare
                    // failure.
                    Assert.Contains("Benchmark failed. Ensure that the loop cable is properly connected and try again.", app.Log);
                }
            }
        }

        [Fact]
        public void SaveToFileWritesTheTimingsInTheFormatOfTheExtension()
        {
            // A system culture with a decimal comma, which the benchmark's thread takes.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
            try
            {
                using (var bus = new Bus(Bus.First))
                using (var app = OpenFirst(bus))
                {
                    app.Do(() => app.Control<CheckBox>("_benchmarkLogToFile").Checked = true);
                    // Each extension gets its own file. The .txt one is not a supported format and
                    // must be refused with a log line.
                    foreach (var ext in new[] { ".csv", ".m", ".txt" })
                    {
                        // The file sits in the bus folder's parent and is named after that folder,
                        // so each bus gets its own file name.
                        string file = Path.Combine(bus.Folder, "..", Path.GetFileName(bus.Folder) + ext);
                        // The location is set by calling the form's method by name.
                        app.Call("SetBenchmarkLocation", file);
                        // The log is cleared between runs, so Done! from the previous extension
                        // can't end this wait at once.
                        app.Click("_benchmarkClearButton");
                        RunBenchmark(app, "_pingButton", log => log.Contains("Done!") || log.Any(l => l.StartsWith("Invalid log")));

                        if (ext == ".txt")
                        {
                            Assert.Contains("Invalid log file name or file access denied.", app.Log);
                            continue;
                        }
                        string[] lines = File.ReadAllLines(file);
                        File.Delete(file);
                        if (ext == ".csv")
                        {
                            Assert.Equal("Ping response time (ms)", lines[0]);
                            // After the header, all ten timings must parse as numbers.
                            Assert.Equal(10, lines.Skip(1).Count(l => double.TryParse(l, out _)));
                        }
                        else
                        {
                            Assert.Equal(new[] { "%Ping response time (ms)", "rrb = [ " }, lines.Take(2));
                            // Whatever the culture, the .m file must use a point, three decimals,
                            // and a comma and space after each value.
                            Assert.Equal(10, lines.Count(l => System.Text.RegularExpressions.Regex.IsMatch(l, @"^\d+\.\d{3}, $")));
                            Assert.Equal("]; ", lines.Last());
                        }
                    }
                }
            }
            finally
            {
                // Resetting to null restores the default culture for threads started by later
                // tests.
                CultureInfo.DefaultThreadCurrentCulture = null;
            }
        }

        [Fact]
        public void HotPlugRefreshesTheMenuReopensTheLastDeviceAndClosesTheRemovedOne()
        {
            using (var bus = new Bus())
            using (var app = new App(Bus.First))
            {
                // Plugging a device that isn't remembered fills the menu but leaves the remembered
                // one not found.
                bus.Plug(Bus.Economy);
                app.WaitFor(() => app.Devices.Length == 1 && app.Status.StartsWith("RRB not found"), "the Economy device in the menu");

                // Plugging the remembered device must reopen it without any click.
                bus.Plug(Bus.First);
                app.WaitFor(() => app.Devices.Contains(FirstItem) && app.Status == "Ready", "the last device reopened");

                // Removing the open device closes it, resets the status and disables Store.
                bus.Unplug(Bus.First);
                app.WaitFor(() => app.Devices.Length == 1 && app.Status == "No device selected", "the open device closed");
                Assert.False(app.Do(() => app.Control<Button>("_storeButton").Enabled));
            }
        }

        [Fact]
        public void AboutOpensAndCloseEndsTheProgram()
        {
            using (var bus = new Bus(Bus.First))
            using (var app = OpenFirst(bus))
            {
                // The click is posted with BeginInvoke and the box is awaited separately. That
                // way, a box that holds the window's thread until it is closed can't stall the
                // test.
                app.Form.BeginInvoke((Action)(() => app.Control<ToolStripMenuItem>("aboutToolStripMenuItem").PerformClick()));
                app.WaitFor(() => Application.OpenForms.OfType<ixdeVex.AboutBox>().Any(), "the about box");
                // Pressing the box's accept button closes it, which the next wait confirms.
                app.Do(() => Application.OpenForms.OfType<ixdeVex.AboutBox>().Single().AcceptButton.PerformClick());
                app.WaitFor(() => !Application.OpenForms.OfType<ixdeVex.AboutBox>().Any(), "the about box closed");

                app.Do(() => app.Control<CheckBox>("_readyLedCb").Checked = false);
                // The checkbox text follows its checked state.
                Assert.Equal("Ready LED disabled", app.Do(() => app.Control<CheckBox>("_readyLedCb").Text));

                // Close from the menu must end the program, as App.Ended reports.
                app.Click("closeToolStripMenuItem");
                Assert.True(app.Ended());
            }
        }
    }
}
