using System.Collections.Generic;
using System.Windows;

namespace WinPlayWPF
{
    /// <summary>
    /// Lets the viewer choose among the producers whose customer data is stored. Each entry is
    /// { stored data, ProducerCompany }.
    /// </summary>
    public partial class Producers : Window
    {
        private readonly List<string[]> producers;
        public string data;

        public Producers(List<string[]> producers)
        {
            InitializeComponent();
            this.producers = producers;
            foreach (string[] producer in producers)
            {
                lstProducers.Items.Add(producer[1]);
            }
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            if (lstProducers.SelectedIndex < 0)
            {
                CUtility.ShowOKMessageBox("Please choose a producer.", this);
                return;
            }
            data = producers[lstProducers.SelectedIndex][0];
            DialogResult = true;
        }
    }
}
