using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Patagames.Pdf.Enums;

namespace BrasaRio.Client.Components.PDFViewer.Helpers
{
    /// <summary>
    /// The search box of a PDF view: Enter asks for a search of the text (NeedSearch); the arrows
    /// step through the hits (CurrentRecord, 1-based, of TotalRecords).
    /// </summary>
    public class PDFSearchBar : StackPanel
    {
        private readonly TextBox searchBox = new TextBox { MinWidth = 150 };
        private readonly TextBlock recordText = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(5, 0, 5, 0) };
        private int currentRecord;
        private int totalRecords;

        public PDFSearchBar()
        {
            Orientation = Orientation.Horizontal;
            var previous = new Button { Content = "<" };
            var next = new Button { Content = ">" };
            previous.Click += (s, e) => Step(-1);
            next.Click += (s, e) => Step(1);
            searchBox.KeyDown += (s, e) =>
            {
                if (e.Key == Key.Enter)
                    NeedSearch?.Invoke(this, EventArgs.Empty);
            };
            Children.Add(searchBox);
            Children.Add(previous);
            Children.Add(recordText);
            Children.Add(next);
            UpdateRecordText();
        }

        public event EventHandler NeedSearch;

        public event EventHandler CurrentRecordChanged;

        public string SearchText
        {
            get => searchBox.Text;
            set => searchBox.Text = value;
        }

        public FindFlags FindFlags { get; set; }

        public int CurrentRecord
        {
            get => currentRecord;
            set
            {
                if (currentRecord == value)
                    return;
                currentRecord = value;
                UpdateRecordText();
                CurrentRecordChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public int TotalRecords
        {
            get => totalRecords;
            set
            {
                totalRecords = value;
                if (currentRecord > totalRecords)
                    CurrentRecord = totalRecords;
                UpdateRecordText();
            }
        }

        /// <summary>
        /// Past the last hit comes the first again, and before the first the last.
        /// </summary>
        private void Step(int by)
        {
            if (totalRecords == 0)
                return;
            CurrentRecord = (currentRecord - 1 + by + totalRecords) % totalRecords + 1;
        }

        private void UpdateRecordText() => recordText.Text = currentRecord + " / " + totalRecords;
    }
}
