/*
 * Picks the view model class for one form cell from its metadata. The lowercased Type string
 * chooses the class, and for dates the Format string further picks a time, date-time or date cell.
 * Unknown types fall back to the base FormCellViewModel. Every branch passes the same five
 * arguments unchanged.
 */
using Talreren.App.Core.Model;
using System;

namespace Talreren.App.Core.ViewModels
{
	public class FormCellFactory
	{
		public static FormCellViewModel Create(MetadataContainer metadata, DataContainer data, Entity entity, MetaFormCell item, FormPageViewModel page)
		{
			if (item == null)
			{
				throw new ArgumentException("item is null");
			}

			// Lowercasing makes type matching case-insensitive, so "Rating" and "RATING" both give
			// a rating cell.
			switch (item.Type.ToLower())
			{

				case "rating":
					return new RatingCellViewModel(metadata, data, entity, item, page);

				case "boolean":
					return new BooleanCellViewModel(metadata, data, entity, item, page);

				case "date":
					if (string.Equals(item.Format, "Hours", System.StringComparison.OrdinalIgnoreCase))
					{
						return new TimeCellViewModel(metadata, data, entity, item, page);
					}
					else if (string.IsNullOrWhiteSpace(item.Format) ||
						item.Format.Equals("DayAndHours", System.StringComparison.OrdinalIgnoreCase))
					{
						// A null, blank or "DayAndHours" format yields a combined date-and-time
						// cell.
						return new DateTimeCellViewModel(metadata, data, entity, item, page);
					}
					else
					{
						// Any other non-blank format, such as "Day", gives a date-only cell.
						return new DateCellViewModel(metadata, data, entity, item, page);
					}

				case "scan":
					return new ScanCellViewModel(metadata, data, entity, item, page);

				case "sign":
					return new Image64CellViewModel(metadata, data, entity, item, page);

				case "capture":
					return new CaptureCellViewModel(metadata, data, entity, item, page);

				// Both "picklist" and "dynamic" types share the picklist view model.
				case "picklist":
				case "dynamic":
					return new PicklistCellViewModel(metadata, data, entity, item, page);

				default:
					break;
			}

			return new FormCellViewModel(metadata, data, entity, item, page);
		}
	}
}
