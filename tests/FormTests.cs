/*
 * Exercises Form1 end to end. Each test empties and refills the MariaDB Urls table, opens a form
 * on its own STA thread, sets filter boxes and check boxes, clicks buttons and reads back the Url
 * column of grid dgv1. Button2 restores the defaults and Button1 runs the query, so Query clears
 * earlier filters before it sets one. Click closes any modal dialog the click opens and returns
 * those dialogs so tests can check them. A failure on the UI thread is carried back and rethrown
 * on the test thread. Tests run one at a time because they all share the Urls table and the
 * screenshots folder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using MySqlConnector;
using Query;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Query.Tests
{
    /// <summary>
    /// Drives the real Form1 under Xvfb, over the SQL Server stand-in and the MariaDB database
    /// urls_test that run.sh starts, with the settings it writes to the Mono registry.
    /// </summary>
    public class FormTests
    {
        // Title, Url, User, Machine, Browser, TimeStamp, Seconds, RedFlag
        private static readonly object[][] Visits =
        {
            new object[] { "News", "http://news.example/sport", "carol", "PC2", 3, new DateTime(2024, 3, 7, 12, 0, 0), 5, -1 },
            new object[] { "Mail", "http://mail.example/inbox", "alice", "PC1", 1, new DateTime(2024, 3, 5, 9, 0, 0), 10, 0 },
            new object[] { "Games", "http://games.example/play", "bob", "PC2", 2, new DateTime(2023, 12, 24, 8, 0, 0), 120, 0 },
            new object[] { "Shop", "http://shop.example/cart", "bob", "PC1", 3, new DateTime(2024, 4, 10, 11, 0, 0), 300, 0 },
            new object[] { "News", "http://news.example/today", "alice", "PC1", 2, new DateTime(2024, 3, 6, 10, 0, 0), 60, -1 },
        };

        /// <summary>
        /// The expected arrays list Urls in the order the form shows rows after loading: Today,
        /// Inbox, Cart, Play, Sport. That is neither insertion order nor TimeStamp order, so every
        /// order assertion depends on the form's own sorting.
        /// </summary>
        private const string Today = "http://news.example/today", Inbox = "http://mail.example/inbox", Cart = "http://shop.example/cart", Play = "http://games.example/play", Sport = "http://news.example/sport";

        [Fact]
        public void RestoreDefaultsPutsEveryFilterBack()
        {
            WithForm(Visits, form =>
            {
                foreach (string name in new[] { "TextBox1", "TextBox2", "TextBox3", "TextBox4", "TextBox5", "TextBox6", "TextBox7", "TextBox8" })
                {
                    Get<TextBox>(form, name).Text = "7";
                }

                Get<CheckBox>(form, "CheckBox1").Checked = true;
                foreach (string name in new[] { "CheckBox2", "CheckBox3", "CheckBox4" })
                {
                    Get<CheckBox>(form, name).Checked = false;
                }

                Click(form, "Button2");
                // Defaults after Button2: the two Seconds bounds, TextBox4 and TextBox5, hold 0
                // and every other box is empty; CheckBox1 is off and CheckBox2 to CheckBox4 are
                // on.
                Assert.Equal(new[] { "", "", "", "0", "0", "", "", "" }, new[] { 1, 2, 3, 4, 5, 6, 7, 8 }.Select(i => Get<TextBox>(form, "TextBox" + i).Text));
                Assert.Equal(new[] { false, true, true, true }, new[] { 1, 2, 3, 4 }.Select(i => Get<CheckBox>(form, "CheckBox" + i).Checked));
            });
        }

        [Fact]
        public void SecondsBoxThatLosesFocusIsRewrittenAsNumber()
        {
            WithForm(Visits, form =>
            {
                TextBox above = Get<TextBox>(form, "TextBox4"), below = Get<TextBox>(form, "TextBox5");
                above.Text = "12abc";
                // Only moving focus to another box triggers the rewrite, and DoEvents lets the
                // focus messages run before the check. A leading number is kept ("12abc" becomes
                // "12"), and text with no number becomes "0".
                above.Focus();
                Application.DoEvents();
                below.Focus();
                Application.DoEvents();
                Assert.Equal("12", above.Text);
                below.Text = "abc";
                Get<TextBox>(form, "TextBox1").Focus();
                Application.DoEvents();
                Assert.Equal("0", below.Text);
            });
        }

        [Fact]
        public void StartLoadsEveryRowInOrderFromSqlServer()
        {
            WithForm(Visits, form =>
            {
                Assert.Equal("Query URL Scanner MS SQL Server Database", form.Text);
                Assert.Equal(new[] { Today, Inbox, Cart, Play, Sport }, Urls(form));
                DataGridViewRow first = Get<DataGridView>(form, "dgv1").Rows[0];
                // The cells must hold Int32 and DateTime values, because Assert.Equal compares
                // boxed values by type as well as by value. Browser 2, Seconds 60 and RedFlag -1
                // belong to the Today row.
                Assert.Equal(new object[] { "News", "alice", 2, new DateTime(2024, 3, 6, 10, 0, 0), 60, -1 }, new[] { "Title", "User", "Browser", "TimeStamp", "Seconds", "RedFlag" }.Select(c => first.Cells[c].Value));
            });
        }

        [Fact]
        public void RunQueryNarrowsByTextFiltersAndRedFlag()
        {
            WithForm(Visits, form =>
            {
                // Each Query call restores the defaults first, so these lines test one filter
                // each. TextBox1 matches Machine, TextBox7 User, TextBox2 Title, and TextBox6
                // matches Url with % as a wildcard.
                Assert.Equal(new[] { Play, Sport }, Query(form, "TextBox1", "PC2"));
                Assert.Equal(new[] { Cart, Play }, Query(form, "TextBox7", "bob"));
                Assert.Equal(new[] { Today, Sport }, Query(form, "TextBox2", "News"));
                Assert.Equal(new[] { Cart }, Query(form, "TextBox6", "%/cart"));
                Click(form, "Button2");
                Get<TextBox>(form, "TextBox1").Text = "PC1";
                // CheckBox1 together with PC1 keeps only Today, because of the three PC1 rows only
                // Today has a nonzero RedFlag (-1).
                Get<CheckBox>(form, "CheckBox1").Checked = true;
                Click(form, "Button1");
                Assert.Equal(new[] { Today }, Urls(form));
                Click(form, "Button2");
                Click(form, "Button1");
                Assert.Equal(new[] { Today, Inbox, Cart, Play, Sport }, Urls(form));
            });
        }

        [Fact]
        public void RunQueryNarrowsByBrowserAndSeconds()
        {
            WithForm(Visits, form =>
            {
                // Clearing CheckBox4 drops the Browser 3 rows (Cart and Sport). Below, clearing
                // CheckBox2 drops the Browser 1 row (Inbox).
                Get<CheckBox>(form, "CheckBox4").Checked = false;
                Assert.Equal(new[] { Today, Inbox, Play }, Query(form));
                Get<CheckBox>(form, "CheckBox4").Checked = true;
                Get<CheckBox>(form, "CheckBox2").Checked = false;
                Assert.Equal(new[] { Today, Cart, Play, Sport }, Query(form));
                // Query restores the defaults, so CheckBox2 is on again here. TextBox4 is an
                // inclusive lower bound on Seconds and TextBox5 an inclusive upper bound: a value
                // of 60 keeps the 60-second Today row in both lists.
                Assert.Equal(new[] { Today, Cart, Play }, Query(form, "TextBox4", "60"));
                Assert.Equal(new[] { Today, Inbox, Sport }, Query(form, "TextBox5", "60"));
                // The range 10 to 120 keeps Inbox (10), Today (60) and Play (120) and drops Cart
                // (300) and Sport (5), so both ends are inclusive.
                Get<TextBox>(form, "TextBox4").Text = "10";
                Get<TextBox>(form, "TextBox5").Text = "120";
                Click(form, "Button1");
                Assert.Equal(new[] { Today, Inbox, Play }, Urls(form));
            });
        }

        [Fact]
        public void RunQueryNarrowsByDateRange()
        {
            WithForm(Visits, form =>
            {
                // TextBox3 is a lower date bound: 03/06/2024 keeps Today (3/6 10:00), Sport (3/7)
                // and Cart (4/10).
                Assert.Equal(new[] { Today, Cart, Sport }, Query(form, "TextBox3", "03/06/2024"));
                Get<TextBox>(form, "TextBox3").Text = "03/06/2024";
                Get<TextBox>(form, "TextBox8").Text = "03/31/2024";
                Click(form, "Button1");
                Assert.Equal(new[] { Today, Sport }, Urls(form));
                Get<TextBox>(form, "TextBox3").Text = "12/24/2023";
                // As the upper bound, TextBox8 covers the whole day. Today, at 10:00 on 3/6, still
                // passes with 03/06/2024, and Play, at 8:00 on 12/24/2023, passes the lower bound.
                Get<TextBox>(form, "TextBox8").Text = "03/06/2024";
                Click(form, "Button1");
                Assert.Equal(new[] { Today, Inbox, Play }, Urls(form));
            });
        }

        [Fact]
        public void RunQueryWithNonNumericSecondsShowsErrorAndKeepsRows()
        {
            WithForm(Visits, form =>
            {
                // The text is set without a focus change, so it is not rewritten as a number
                // before Button1 reads it. The query must then fail with an Error dialog and leave
                // the five loaded rows in place.
                Get<TextBox>(form, "TextBox4").Text = "x1";
                List<Form> dialogs = Click(form, "Button1");
                Assert.Equal(new[] { "Error" }, dialogs.Select(d => d.Text));
                Assert.Equal(5, Urls(form).Length);
            });
        }

        [Fact]
        public void PrintResultsPreviewsEveryPageAndNothingForEmptyGrid()
        {
            // Sixty rows are enough that the preview needs a second page.
            var rows = Enumerable.Range(0, 60).Select(i => new object[] { "Page " + i, "http://site.example/" + i, "user", "PC", 1, new DateTime(2024, 1, 1).AddMinutes(i), i, 0 });
            WithForm(rows, form =>
            {
                int pages = 0;
                List<Form> dialogs = Click(form, "Button3", dialog =>
                {
                    // Prints the dialog's document again through a PreviewPrintController, which
                    // keeps the pages in memory, and counts the pages it produced.
                    var controller = new PreviewPrintController();
                    PrintDocument document = ((PrintPreviewDialog)dialog).Document;
                    document.PrintController = controller;
                    document.Print();
                    pages = controller.GetPreviewPageInfo().Length;
                });
                Assert.IsType<PrintPreviewDialog>(Assert.Single(dialogs));
                Assert.Equal(2, pages);
                Assert.Empty(Query(form, "TextBox1", "nobody"));
                // With the grid emptied, printing must open no dialog at all.
                Assert.Empty(Click(form, "Button3"));
            });
        }

        [Fact]
        public void EnteringRowShowsItsScreenshotAndKeepsItForRowWithoutOne()
        {
            // The folder comes from the registry settings. The file name is
            // Machine_User_TimeStamp, with the time as yyyyMMddHHmmss, for the Cart row (PC1, bob,
            // 2024-04-10 11:00:00).
            string folder = (string)Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\RC42369").GetValue("ScreenshotsFolder");
            Directory.CreateDirectory(folder);
            string shot = Path.Combine(folder, "PC1_bob_20240410110000.jpg");
            using (var image = new Bitmap(40, 30))
            {
                image.Save(shot, ImageFormat.Jpeg);
            }

            WithForm(Visits, form =>
            {
                var grid = Get<DataGridView>(form, "dgv1");
                var picture = Get<PictureBox>(form, "PictureBox1");
                // Sorting first moves rows away from their load order, so each row is found
                // through its Url rather than a fixed index.
                grid.Sort(grid.Columns["Title"], ListSortDirection.Descending);
                grid.CurrentCell = grid.Rows[Array.IndexOf(Urls(form), Cart)].Cells[0];
                Application.DoEvents();
                Assert.Equal(shot, picture.ImageLocation);
                Assert.NotNull(picture.Image);
                grid.CurrentCell = grid.Rows[Array.IndexOf(Urls(form), Inbox)].Cells[0];
                Application.DoEvents();
                // Inbox has no screenshot file, so the picture must stay on the Cart image.
                Assert.Equal(shot, picture.ImageLocation);
            });
        }

        /// <summary>Sets one filter box on top of the current filters, runs the query and returns the rows' Urls.</summary>
        private static string[] Query(Form form, string box = null, string text = null)
        {
            // Restoring the defaults first keeps filters from earlier calls out of this query.
            // With no box given, the query runs on whatever the form holds now.
            if (box != null)
            {
                Click(form, "Button2");
                Get<TextBox>(form, box).Text = text;
            }

            Click(form, "Button1");
            return Urls(form);
        }

        private static string[] Urls(Form form)
        {
            return Get<DataGridView>(form, "dgv1").Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells["Url"].Value).ToArray();
        }

        private static T Get<T>(Form form, string name) where T : Control
        {
            // Searches child controls too. Single throws if the name is missing or appears more
            // than once.
            return (T)form.Controls.Find(name, true).Single();
        }

        /// <summary>Clicks a button; a timer closes each modal dialog that it opens, after handing it to onDialog.</summary>
        private static List<Form> Click(Form form, string button, Action<Form> onDialog = null)
        {
            var dialogs = new List<Form>();
            // PerformClick does not return while a modal dialog runs, so this timer, which ticks
            // inside that dialog's message loop on the same thread, is what closes it. The list
            // stops a dialog from being handled twice before it is gone.
            using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f.Modal && !dialogs.Contains(f)).ToList())
                    {
                        dialogs.Add(dialog);
                        onDialog?.Invoke(dialog);
                        dialog.Close();
                    }
                };
                timer.Start();
                Get<Button>(form, button).PerformClick();
            }

            // Lets messages left over from the click and the closed dialogs run before the caller
            // checks the form.
            Application.DoEvents();
            return dialogs;
        }

        /// <summary>Puts the rows into MariaDB, then shows a Form1 as Program.Main does, on a UI thread of its own.</summary>
        private static void WithForm(IEnumerable<object[]> rows, Action<Form1> test)
        {
            using (var connection = new MySqlConnection(Environment.GetEnvironmentVariable("QUERY_TEST_DB")))
            {
                connection.Open();
                // Every test starts from exactly its own rows, since the table is shared.
                new MySqlCommand("DELETE FROM Urls", connection).ExecuteNonQuery();
                foreach (object[] row in rows)
                {
                    var insert = new MySqlCommand("INSERT INTO Urls (Title,Url,User,Machine,Browser,TimeStamp,Seconds,RedFlag) VALUES (@p0,@p1,@p2,@p3,@p4,@p5,@p6,@p7)", connection);
                    for (int i = 0; i < row.Length; i++)
                    {
                        insert.Parameters.AddWithValue("@p" + i, row[i]);
                    }

                    insert.ExecuteNonQuery();
                }
            }

            Exception failure = null;
            var thread = new Thread(() =>
            {
                try
                {
                    Application.EnableVisualStyles();
                    using (var form = new Form1())
                    {
                        form.Show();
                        Application.DoEvents();
                        test(form);
                        form.Close();
                    }
                }
                catch (Exception ex)
                {
                    failure = ex;
                }
            });
            // Windows Forms needs a single-threaded apartment. The test thread waits on Join, so
            // the form's whole life runs inside this thread.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (failure != null)
            {
                // Rethrows on the test thread while keeping the UI thread's stack trace, so xUnit
                // reports the real failure.
                ExceptionDispatchInfo.Capture(failure).Throw();
            }
        }
    }
}
