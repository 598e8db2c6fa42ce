/*
 * Shows the "basic" and "engineering" column templates, each as a title, its column names joined
 * by " · " and a row of colour swatches, and reports the picked template key through
 * TemplateChosen. Swatches are built once in the constructor, while the texts come from
 * ApplyLocalization, which can run again to refresh them. Each template button carries its key in
 * Tag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ralroto.Services.TaskPlanner;

namespace ralroto.Forms.TaskPlanner
{
    public partial class ColumnTemplatePicker : UserControl
    {
        public event EventHandler<string> TemplateChosen;

        public ColumnTemplatePicker()
        {
            // Must run first, because it creates the named elements that the following lines fill.
            InitializeComponent();
            BasicTemplateSwatches.ItemsSource = GetTemplateBrushes("basic");
            EngineeringTemplateSwatches.ItemsSource = GetTemplateBrushes("engineering");
            ApplyLocalization();
        }

        internal void ApplyLocalization()
        {
            BasicTemplateTitle.Text = TaskPlannerText.Get("Board.TemplateBasicTitle", "Basic");
            BasicTemplateColumns.Text = string.Join(" · ", BoardColumnService.GetTemplateNames("basic"));
            EngineeringTemplateTitle.Text = TaskPlannerText.Get("Board.TemplateEngineeringTitle", "Engineering");
            EngineeringTemplateColumns.Text = string.Join(" · ", BoardColumnService.GetTemplateNames("engineering"));
        }

        private static List<Brush> GetTemplateBrushes(string templateKey)
        {
            var template = ralroto.Models.TaskPlanner.TaskPlannerPalette.GetTemplate(templateKey);
            if (template == null)
            {
                // An unknown template key gives an empty swatch row instead of an error.
                return new List<Brush>();
            }

            return template.Columns
                .Select(column => (Brush)TaskCardItem.GetBrush(column.Item1, 1))
                .ToList();
        }

        private void TemplateButton_Click(object sender, RoutedEventArgs e)
        {
            // Drops the click unless the sender has a non-empty string Tag, so subscribers never
            // receive an empty key.
            if (!(sender is FrameworkElement element) || !(element.Tag is string templateKey) || templateKey.Length == 0)
            {
                return;
            }

            TemplateChosen?.Invoke(this, templateKey);
        }
    }
}
