/*
 * Reference window with three grids: characteristics, modifiers and selection hints, built from
 * GeometricToleranceCatalog and labelled through GeometricToleranceTexts. Characteristic rows are
 * built once and reused by the selection rows, so each picture loads once. The place button starts
 * the native command through GeometricTolerancePage and closes the window on success; Escape also
 * closes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralroto.SolidWorksAddIn.GeometricTolerance
{
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using Ralroto.SolidWorksAddIn;

	internal partial class GeometricToleranceReferenceWindow : Window
	{
		private readonly GeometricTolerancePage _page;

		private readonly List<GeometricCharacteristicRow> _rows;

		/// <summary>
		/// Initialized before the constructor body runs, so the row builders can use it.
		/// </summary>
		private readonly GeometricToleranceTexts _texts = new GeometricToleranceTexts();

		public GeometricToleranceReferenceWindow(GeometricTolerancePage page)
		{
			// Must run first, because it creates the named controls that the later steps set.
			InitializeComponent();
			SetSizeWithinWorkArea();
			_page = page;
			// Must exist before CreateSelectionRows, which looks characteristics up in it.
			_rows = CreateCharacteristicRows();
			ApplyTexts();
			ApplyColumnHeaders();
			CharacteristicsDataGrid.ItemsSource = _rows;
			ModifiersDataGrid.ItemsSource = CreateModifierRows();
			SelectionDataGrid.ItemsSource = CreateSelectionRows();
		}

		/// <summary>
		/// Shrinks each size to the screen work area. For example, a width of 1200 on a
		/// 1024-unit-wide work area becomes 1024, while smaller values stay.
		/// </summary>
		private void SetSizeWithinWorkArea()
		{
			Rect workArea = SystemParameters.WorkArea;
			MinWidth = Math.Min(MinWidth, workArea.Width);
			MinHeight = Math.Min(MinHeight, workArea.Height);
			Width = Math.Min(Width, workArea.Width);
			Height = Math.Min(Height, workArea.Height);
		}

		private List<GeometricCharacteristicRow> CreateCharacteristicRows()
		{
			List<GeometricCharacteristicRow> rows = new List<GeometricCharacteristicRow>();

			foreach (GeometricCharacteristic characteristic in GeometricToleranceCatalog.Characteristics)
			{
				rows.Add(new GeometricCharacteristicRow(
					characteristic,
					_texts,
					GeometricToleranceImageService.GetPicture(characteristic)));
			}

			return rows;
		}

		private List<ToleranceModifierRow> CreateModifierRows()
		{
			List<ToleranceModifierRow> rows = new List<ToleranceModifierRow>();

			foreach (ToleranceModifier modifier in GeometricToleranceCatalog.Modifiers)
			{
				rows.Add(new ToleranceModifierRow(modifier, _texts));
			}

			return rows;
		}

		private List<ToleranceSelectionRow> CreateSelectionRows()
		{
			List<ToleranceSelectionRow> rows = new List<ToleranceSelectionRow>();

			foreach (ToleranceSelectionHint hint in GeometricToleranceCatalog.SelectionHints)
			{
				rows.Add(new ToleranceSelectionRow(
					hint,
					_texts,
					GetCharacteristicRows(hint.CharacteristicKeys)));
			}

			return rows;
		}

		/// <summary>
		/// Keeps the order of the keys and skips a key with no matching row. The returned rows are
		/// the same objects shown on the characteristics tab.
		/// </summary>
		private List<GeometricCharacteristicRow> GetCharacteristicRows(string[] keys)
		{
			List<GeometricCharacteristicRow> rows = new List<GeometricCharacteristicRow>();

			foreach (string key in keys)
			{
				GeometricCharacteristicRow row = _rows.Find(
					item => item.Characteristic.Key == key);

				if (row != null)
				{
					rows.Add(row);
				}
			}

			return rows;
		}

		private void ApplyTexts()
		{
			Title = _texts.WindowTitle;
			HeadingTextBlock.Text = _texts.Heading;
			SubtitleTextBlock.Text = _texts.Subtitle;
			CharacteristicsTabItem.Header = _texts.CharacteristicsTab;
			ModifiersTabItem.Header = _texts.ModifiersTab;
			SelectionTabItem.Header = _texts.SelectionTab;
			StatusTextBlock.Text = _texts.ReadyHint;
			PlaceButton.Content = _texts.PlaceButton;
		}

		private void ApplyColumnHeaders()
		{
			CharacteristicColumn.Header = _texts.CharacteristicColumn;
			PictureColumn.Header = _texts.PictureColumn;
			ControlsColumn.Header = _texts.ControlsColumn;
			ApplicationsColumn.Header = _texts.ApplicationsColumn;
			TolerancesColumn.Header = _texts.TolerancesColumn;
			ExampleColumn.Header = _texts.ExampleColumn;
			DatumColumn.Header = _texts.DatumColumn;
			SymbolColumn.Header = _texts.SymbolColumn;
			NameColumn.Header = _texts.NameColumn;
			PlacementColumn.Header = _texts.PlacementColumn;
			PurposeColumn.Header = _texts.PurposeColumn;
			StandardColumn.Header = _texts.StandardColumn;
			RequirementColumn.Header = _texts.RequirementColumn;
			RecommendedColumn.Header = _texts.RecommendedColumn;
			// Reuses the datum header text.
			SelectionDatumColumn.Header = _texts.DatumColumn;
			TypicalCaseColumn.Header = _texts.TypicalCaseColumn;
			GuideValueColumn.Header = _texts.GuideValueColumn;
			NoteColumn.Header = _texts.NoteColumn;
		}

		private void PlaceButton_Click(object sender, RoutedEventArgs e)
		{
			// Open returns false both without a drawing and when the native command does not
			// start. Either case shows the no-drawing hint and keeps the window open.
			if (!_page.Open())
			{
				StatusTextBlock.Text = _texts.NoDrawingHint;
				return;
			}

			// Closing raises Closed, which clears the command's window reference.
			Close();
		}

		private void CloseOnEscape(object sender, KeyEventArgs e)
		{
			if (e.Key != Key.Escape)
			{
				return;
			}

			// Marking the key handled stops the Escape press from routing further.
			e.Handled = true;
			Close();
		}
	}
}
