/*
 * Builds a MetadataContainer, plus the layout and form lists, from a metadata XML document
 * delivered as SAX callbacks. OnElementStart and OnElementEnd drive a nested state machine with
 * one enum per depth. These enums record which section, item, block and sub-block is open, and a
 * tag is read only as those states allow, so the same tag name can mean different things in
 * different sections. OnCharacters collects element text into value, which end handlers read.
 * Objects are usually created and attached on start tags, get their text on end tags, and the
 * current-object fields are cleared as their elements close. OnParsingEnded runs last and copies
 * layouts and forms from their repositories into the container.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Talreren.App.Core.Model;

namespace Talreren.App.Core.Serialization
{
	/// <summary>
	/// All parse state lives in instance fields. Nothing here resets the states or clears Warnings
	/// and Errors, so an instance holds everything from every document fed to it.
	/// </summary>
	public class MetadataSaxHandler : XmlSaxParser.ISaxHandler
	{
		/// <summary>
		/// The top-level section being read. NONE means the parser is between sections, where a
		/// start tag may open a new section.
		/// </summary>
		enum FirstLevel
		{
			NONE,
			PARSING_ENTITIES,
			PARSING_LAYOUTS,
			PARSING_ERRORS,
			PARSING_WARNINGS,
            PARSING_SENTITIES,
            PARSING_SCHEDULED_ENTITIES,
            PARSING_CHART_ENTITIES,
            PARSING_PDF_ENTITIES,
            PARSING_DYNAMIC_ENTITIES,
            PARSING_PENTITIES,
            PARSING_CPENTITIES,
            PARSING_FORMS,
            PARSING_HASH,
            PARSING_GeoEntities,
        }
		
		/// <summary>
		/// The single item open inside a section, such as an entity, a layout or a form. Flat
		/// sections like Portfolio never leave NONE here.
		/// </summary>
		enum SecondLevel
		{
			NONE,
			PARSING_ENTITY,
			PARSING_LAYOUT,
			PARSING_FORM,
			PARSING_SENTIE,
            PARSING_GeoEntity,
        }
		
		/// <summary>
		/// The block open inside an entity or a form, such as Def, Labels, Fields, Splits or Item.
		/// </summary>
		enum ThirdLevel
		{
			NONE,
			PARSING_DEF,
			PARSING_LABELS,
			PARSING_FIELDS,
            PARSING_SPLITS,
            PARSING_ITEM,
        }
		
		/// <summary>
		/// The sub-block open inside a depth-three block: Enumerations under a field definition,
		/// Choices or Mapping under a form Item, or a single Split.
		/// </summary>
		enum FourthLevel
		{
			NONE,
            PARSING_CHOICES,
			PARSING_MAPPING,
			PARSING_SPLIT,
			PARSING_ENUMERATIONS,
		}

        /// <summary>
        /// Tracks whether a Choice element is open inside Choices, so the Choice end tag is paired
        /// with the Choice object its start tag made.
        /// </summary>
        enum FifthLevel
        {
            NONE,
            PARSING_CHOICE
        }

        enum SixthLevel
        {
            NONE,
            PARSING_CHOICES,
        }

        /// <summary>
        /// Each list gets the text of every Error or Warning element, in document order.
        /// </summary>
        public List<string> Warnings = new List<string>();
        public List<string> Errors = new List<string>();

        /// <summary>
        /// Created only when an Entities element starts. Every other section that adds to it, and
        /// the MaximumFavoriteCount element, relies on Entities having come first.
        /// </summary>
        public MetadataContainer MetadataContainer { get; private set; }
		public string progress;

		/// <summary>
		/// These hold the entity and field open inside Entity and IDef or Field. m_EnumId keeps the
		/// id of the open Enumeration until its end tag pairs it with the element text.
		/// </summary>
		public MetaEntity m_CurrentMetaEntity = null;
		public MetaField m_CurrentMetaField = null;
		public string m_EnumId = null;
		public MetaEntityLayout m_CurrentLayout = null;
		/// <summary>
		/// Holds the text of the element being read, as rebuilt from mBuffer by OnCharacters since
		/// the last start tag.
		/// </summary>
		public string value;
		FirstLevel FirstState = FirstLevel.NONE;
		SecondLevel SecondState = SecondLevel.NONE;
		ThirdLevel ThirdState = ThirdLevel.NONE;
		FourthLevel FourthState = FourthLevel.NONE;
		FifthLevel FifthState = FifthLevel.NONE;
		/// <summary>
		/// Each repository exists only after its section (Settings or Formulars) has started.
		/// Entries pile up here until OnParsingEnded copies them out.
		/// </summary>
		public TalrerenLayoutRepository mTalrerenLayoutRepo = null;
		public MetaFormRepository mTalrerenFormRepo = null;
		/// <summary>
		/// These hold the form, cell and choice now being filled while inside Formular, Item and
		/// Choice. Each is cleared or replaced when its element closes or the next one opens.
		/// </summary>
		public MetaForm mMetaForm = null;
		public MetaFormCell mMetaFormCell = null;
		public Choice mChoice = null;
		public SEntity mSEntity = null;
		public ScheduledEntity mScheduledEntity = null;
        public ChartEntity mChartEntity = null;
        public PdfEntity mPdfEntity = null;
        public Shortcut mPEntity = null;
		public CategoryShortcut mCPEntity = null;
		public StringBuilder mBuffer = null;
		/// <summary>
		/// Holds the text of the Hash element, once that element has closed.
		/// </summary>
		public string mHash = null;

		/// <summary>
		/// ToList takes a new list of what the repositories hold at this moment, so call this only
		/// after the last element has been handled.
		/// </summary>
		public void OnParsingEnded()
    	{
	        // Both repositories are created only when Settings and Formulars start. A document
	        // without either section gets an empty list for it.
	        MetadataContainer.Layouts = mTalrerenLayoutRepo?.Layouts.ToList() ?? new List<MetaEntityLayout>();
			MetadataContainer.MetaForms = mTalrerenFormRepo?.MetaForms.ToList() ?? new List<MetaForm>();
    	}

		public void OnElementStart (String startName, AttributeCollection attributes)
    	{
			// Every element start discards the buffer and the text. Element text is read from value,
			// which OnCharacters builds from every chunk reported since, so an empty element reads
			// an empty text.
			mBuffer = new StringBuilder();
			value = string.Empty;
			// Branches test the outermost state first and then go deeper. Each depth reacts only
			// to the tag names expected there, and every other start tag is ignored.
			if (FirstState == FirstLevel.PARSING_ENTITIES)
			{
				if (SecondState == SecondLevel.PARSING_ENTITY)
				{
					if (ThirdState == ThirdLevel.PARSING_DEF) 
					{
						if (FourthState == FourthLevel.PARSING_ENUMERATIONS) 
						{
							if (startName.Equals("Enumeration"))
							{
								// Only the id is recorded here. The text is read when the
								// Enumeration ends, and both are attached to the current field
								// together.
								m_EnumId = attributes["id"];
							}
						}
						else if (FourthState == FourthLevel.NONE)
						{
							// For example, a Field element with id "f1", type "int" and visible
							// "false" gives a MetaField with Id "f1", Type "NUMBER" and Visible
							// false. Attributes that are absent leave the MetaField defaults in
							// place.
							if (startName.Equals("IDef") || startName.Equals("Field"))
							{
								var displayName = attributes["name"];
								var type = attributes["type"];
								var visible = attributes["visible"];
								var group = attributes["group"];
								var outputFormat = attributes["outputFormat"];
								m_CurrentMetaField = new MetaField {Id = attributes["id"]};
								if (displayName != null)
								{
									m_CurrentMetaField.DisplayName = displayName;
								}
								if (type != null)
								{
									m_CurrentMetaField.Type = GetItemType(type);
								}
								if (visible != null)
								{
									// bool.Parse accepts only "true" or "false" in any case, with
									// surrounding spaces allowed. Any other text throws, which
									// ends the parse.
									m_CurrentMetaField.Visible = bool.Parse(visible);
								}
								if (group != null)
								{
									m_CurrentMetaField.Group = group;
								}
								if (outputFormat != null)
								{
									m_CurrentMetaField.Format = outputFormat;
								}
                                // The field is added to the entity at its start tag, so
                                // Enumeration children read later fill the same object through
                                // m_CurrentMetaField.
                                m_CurrentMetaEntity.AddField(m_CurrentMetaField);
                            }
                            else if (startName.Equals("Enumerations"))
							{
								// The field end tag sets m_CurrentMetaField to null. So
								// Enumerations must sit inside an IDef or Field element for its
								// Enumeration entries to have a field to attach to.
								FourthState = FourthLevel.PARSING_ENUMERATIONS;
							}
						}
					} 
					else if (ThirdState == ThirdLevel.NONE)
					{
						// Field definitions are read only after Def opens. Other children of
						// Entity outside Def are ignored.
						if (startName.Equals("Def"))
						{
							ThirdState = ThirdLevel.PARSING_DEF;
						}
					}
				}
				else if (SecondState == SecondLevel.NONE)
				{			
					if (startName.Equals("Entity"))
					{
						SecondState = SecondLevel.PARSING_ENTITY;
						// This object only carries IsGridView and the view names into
						// AddMetaEntity. After that, m_CurrentMetaEntity is the entity the
						// container returns.
						m_CurrentMetaEntity = new MetaEntity {Name = attributes["name"]};
                        
                        string isGridView = attributes["isGridView"];
						string uid = attributes["id"];
						string titre = attributes["name"];
						string plural = attributes["plr"];
						// Example: if name is blank and id is "42", then titre becomes "42", and
						// with plr blank the plural becomes "42" as well.
						if (string.IsNullOrWhiteSpace(titre))
						{
							titre = uid;
						}
                        if (string.IsNullOrWhiteSpace(plural))
                        {
                            plural = titre;
                        }
                        if (!string.IsNullOrWhiteSpace(isGridView))
                        {
                            m_CurrentMetaEntity.IsGridView = bool.Parse(isGridView);
                        }
                        m_CurrentMetaEntity.DefaultView = attributes["defaultView"];
                        m_CurrentMetaEntity.DefaultSubView = attributes["defaultSubView"];
                        m_CurrentMetaEntity = MetadataContainer.AddMetaEntity(uid, titre, m_CurrentMetaEntity.IsGridView, m_CurrentMetaEntity.DefaultView, m_CurrentMetaEntity.DefaultSubView);
                        m_CurrentMetaEntity.Plural = plural;
					}
				}
			} 
			else if (FirstState == FirstLevel.PARSING_LAYOUTS)
			{
				if (SecondState == SecondLevel.PARSING_LAYOUT)
				{
					// Labels and Fields only set depth three. Their L and F children become
					// layouts at their end tags, using the element text.
					if (startName.Equals("Labels"))
					{
						ThirdState = ThirdLevel.PARSING_LABELS;
					}
					else if (startName.Equals("Fields"))
					{
						ThirdState = ThirdLevel.PARSING_FIELDS;
					}
					else if (startName.Equals("SplitLayout"))
					{
						// Each SplitLayout is added straight from its attributes and opens no
						// state, so its children are ignored.
						string id = attributes["id"];
						string color = attributes["color"];
						string icon = attributes["icon"];
						m_CurrentLayout.AddSplit(id, color, icon);
					}
				}
				else if (SecondState == SecondLevel.NONE)
				{
					if (startName.Equals("EntitySettings"))
					{
						SecondState = SecondLevel.PARSING_LAYOUT;
						m_CurrentLayout = new MetaEntityLayout();
						string metaEntityId = attributes["id"];
						string color = attributes["color"];
						string icon = attributes["icon"];
						// The layout filled from here on is the one the repository returns for
						// this id. It replaces the object created just above.
						m_CurrentLayout = mTalrerenLayoutRepo.AddLayout(metaEntityId);
						if (metaEntityId != null)
						{
							m_CurrentLayout.Id = metaEntityId;
						}
						if (color != null)
						{
							// Colour is stored upper-cased and icon lower-cased. For example,
							// "ff8800" becomes "FF8800" and "Star" becomes "star".
							m_CurrentLayout.Color = color.ToUpper();
						}
						if (icon != null)
						{
							m_CurrentLayout.Icon = icon.ToLower();
						}
					}
				}
			} 
			else if (FirstState == FirstLevel.PARSING_SENTITIES) 
			{
                // This section only tracks entering and leaving SEntity elements. No object is
                // built from them.
                if (SecondState == SecondLevel.NONE)
                {
					if (startName.Equals("SEntity"))
					{
						SecondState = SecondLevel.PARSING_SENTIE;
					}
				}
			}
			else if (FirstState == FirstLevel.PARSING_GeoEntities)
			{
				// Each GeoEntitySplit inside an open GeoEntity becomes an SEntity in
				// MetadataContainer.Splits. mSEntity keeps the most recent one until GeoEntity
				// closes.
				if (SecondState == SecondLevel.PARSING_GeoEntity && startName.Equals("GeoEntitySplit"))
				{
					this.MetadataContainer.Splits.Add(this.mSEntity = new SEntity()
					{
									Uid = attributes["uid"],
									EntityId = attributes["id"],
									Title = attributes["name"],
									Plural = attributes["plr"]
					});
				}
				else if (SecondState == SecondLevel.NONE)
				{
					if (startName.Equals("GeoEntity"))
					{
						SecondState = SecondLevel.PARSING_GeoEntity;
					}
				}
			}
			else if (FirstState == FirstLevel.PARSING_PENTITIES)
			{
				if (startName.Equals("PEntity"))
				{
					// Convert.ToBoolean turns a missing offline or autoSync attribute into false
					// and parses "True" or "false" in any case. Any other text throws.
					this.mPEntity = new Shortcut () {
						Uid = attributes ["uid"],
						Category = attributes ["category"],
						Title = attributes ["name"],
						Plural = attributes ["plr"],
						IconString = attributes ["icon"],
                        EntityId = attributes ["id"],
                        IsOffline = Convert.ToBoolean(attributes ["offline"]),
                        AutoSync = Convert.ToBoolean(attributes ["autoSync"]),
                        Color = attributes ["color"],
                        DefaultView = attributes ["defaultView"],
                        DefaultSubView = attributes ["defaultSubView"]
			};
			    MetadataContainer.Shortcuts.Add (mPEntity);
			}
			}
			else if (FirstState == FirstLevel.PARSING_CPENTITIES)
			{
				if (startName.Equals("CPEntity"))
				{
					// Each CPEntity becomes a CategoryShortcut added as soon as its start tag is
					// read.
					this.mCPEntity = new CategoryShortcut () {
						Uid = attributes ["uid"],
						Id = attributes ["id"],
						Title = attributes ["name"],
						Color = attributes ["color"]
					};
					MetadataContainer.CategoryShortcuts.Add (mCPEntity);
				}
			}
			else if (FirstState == FirstLevel.PARSING_SCHEDULED_ENTITIES)
			{
				if (startName.Equals("ScheduledEntity"))
				{
					// Dates, times, form and filter are kept as the raw attribute strings. Nothing
					// here parses or checks them.
					this.mScheduledEntity = new ScheduledEntity () {
						EntityId = attributes ["entityId"],
						StartDate = attributes ["startDate"],
						EndDate = attributes ["endDate"],
						EndTime = attributes ["endTime"],
						StartTime = attributes ["startTime"],
                        Form = attributes["form"],
                        Filter = attributes["filter"]
					};
					MetadataContainer.ScheduledEntities.Add (mScheduledEntity);
				}
			}
			else if (FirstState == FirstLevel.PARSING_CHART_ENTITIES)
			{
				if (startName.Equals("ChartEntity"))
				{
					// The chart axes x and y are kept as raw attribute strings.
					this.mChartEntity = new ChartEntity () {
						EntityId = attributes ["entityId"],
                        X = attributes ["x"],
                        Y = attributes ["y"]
					};
					MetadataContainer.ChartEntities.Add (mChartEntity);
				}
			}
            else if (FirstState == FirstLevel.PARSING_PDF_ENTITIES)
            {
                if (startName.Equals("PdfEntity"))
                {
                    this.mPdfEntity = new PdfEntity()
                    {
                        EntityId = attributes["entityId"],
                        Template = attributes["template"],
                        Label = attributes["label"]
                    };
                    MetadataContainer.PdfEntities.Add(mPdfEntity);
                }
            }
            else if (FirstState == FirstLevel.PARSING_DYNAMIC_ENTITIES)
            {
                if (startName.Equals("DynamicEntity"))
                {
                    // Only the entityId string is kept, and it is added even when the attribute is
                    // missing.
                    MetadataContainer.DynamicEntities.Add(attributes["entityId"]);
                }
            }
			else if (FirstState == FirstLevel.PARSING_FORMS)
			{
				if (SecondState == SecondLevel.PARSING_FORM)
				{
					if (ThirdState == ThirdLevel.PARSING_SPLITS)
					{
						// A Split only sets depth four here. Its text is added to the form at the
						// end tag.
						if (startName.Equals("Split")) {
							FourthState = FourthLevel.PARSING_SPLIT;
						}
					}
					else if (ThirdState == ThirdLevel.PARSING_ITEM)
					{
						if (FourthState == FourthLevel.PARSING_CHOICES)
						{
							// The Choice id comes from its attribute. Its Value comes from the
							// element text when the Choice closes.
							if(startName.Equals("Choice"))
							{
								FifthState = FifthLevel.PARSING_CHOICE;
								mChoice = new Choice ();
								var id = attributes ["id"];
								if (id != null) {
									mChoice.Id = id;
								}
							}
						} 
						else if (FourthState == FourthLevel.NONE)
						{
							// Choices and Mapping are read only while an Item is open and no other
							// sub-block is. Their children then fill the current cell.
							if (startName.Equals("Choices")) {
								FourthState = FourthLevel.PARSING_CHOICES;
							} else if (startName.Equals("Mapping")) {
								FourthState = FourthLevel.PARSING_MAPPING;
							}
						}
					} 
					else if (ThirdState == ThirdLevel.NONE)
					{
						if (startName.Equals("Splits")) {
							ThirdState = ThirdLevel.PARSING_SPLITS;
						} 
						else if (startName.Equals("Item")) {
							// Each Item creates a MetaFormCell that its Choices and Mapping
							// children fill until the Item closes.
							ThirdState = ThirdLevel.PARSING_ITEM;
							var min = attributes ["min"];
							var max = attributes ["max"];
							var format = attributes ["format"];
							var size = attributes ["size"];
							var id = attributes ["id"];
							var type = attributes ["type"];
							var label = attributes ["label"];
							var nullable = attributes ["nullable"];
							var hidden = attributes ["hidden"];
							var readOnly = attributes ["ReadOnly"];
                            var defaultValue = attributes["defaultValue"];

                            var parentCell = attributes["parentCell"];
                            var parentCellValue = attributes["parentCellValue"];
                            var operator_ = attributes ["operator"];

                            mMetaFormCell = new MetaFormCell ();
							if (id != null) {
								mMetaFormCell.Id = id;
							}
							if (type != null) {
								mMetaFormCell.Type = type;
								// The raw type text is kept in Type and its mapped value in EType.
								// For example, "picklist" gives FType.PICKLIST.
								mMetaFormCell.EType = GetFormCellType (type);
							}
							if (label != null) {
								mMetaFormCell.Label = label;
							}
							if (format != null) {
								mMetaFormCell.Format = format;
							}
						// These three are copied whether or not the attributes are present.
						mMetaFormCell.Dyn_entity = attributes ["dyn_entity"];
						mMetaFormCell.Dyn_identifier = attributes ["dyn_identifier"];
						mMetaFormCell.Dyn_name = attributes ["dyn_name"];
							// Blank or whitespace-only numbers are skipped. int.Parse throws on
							// anything that is not a whole number, for example "10.5", and that
							// ends the parse.
							if (!string.IsNullOrWhiteSpace(min)) {
								mMetaFormCell.Min = int.Parse (min);
							}
							if (!string.IsNullOrWhiteSpace(max)) {
								mMetaFormCell.Max = int.Parse (max);
							}
							if (!string.IsNullOrWhiteSpace(size)) {
								mMetaFormCell.Size = int.Parse (size);
							}
							if (!string.IsNullOrWhiteSpace(nullable)) {
								mMetaFormCell.Nullable = bool.Parse (nullable);
							}
							if (!string.IsNullOrWhiteSpace(hidden)) {
								mMetaFormCell.Hidden = bool.Parse (hidden);
							}
							if (!string.IsNullOrWhiteSpace(readOnly)) {
								mMetaFormCell.ReadOnly = bool.Parse (readOnly);
							}
    						if (!string.IsNullOrWhiteSpace(defaultValue)) {
    							mMetaFormCell.DefaultValue = defaultValue;
    						}
						    if (!string.IsNullOrWhiteSpace(parentCell)) {
    							mMetaFormCell.ParentCell = parentCell;
    						}
						    if (!string.IsNullOrWhiteSpace(parentCellValue)) {
							    mMetaFormCell.ParentCellValue = parentCellValue;
						    }

						    if (!string.IsNullOrWhiteSpace(operator_)) {
    							mMetaFormCell.Operator = operator_;
    						}

    						// The cell joins the form at its start tag, so the Choices and Mapping
    						// read afterward change the cell already in the form.
    						mMetaForm.AddMetaCell(mMetaFormCell);
						}
					}
				}
				else if (SecondState == SecondLevel.NONE)
				{
					if (startName.Equals("Formular"))
					{
						SecondState = SecondLevel.PARSING_FORM;
						string id = attributes ["id"];
						string label = attributes ["label"];
						string type = attributes ["type"];
						string name = attributes ["name"];
						// The form comes from the repository under this id and name, and the id is
						// also stored as MetaEntityId.
						mMetaForm = mTalrerenFormRepo.AddMetaForm(id, name);
						mMetaForm.Name = name;
						mMetaForm.MetaEntityId = id;
						mMetaForm.Label = label;
						MetaFormType formType;
						// TryParse ignores case. A missing or unknown type gives
						// MetaFormType.None, while Type still keeps the raw text.
						if (!Enum.TryParse<MetaFormType> (type, true, out formType)) {
							formType = MetaFormType.None;
						}
						mMetaForm.EType = formType;
						mMetaForm.Type = type;
					}
				}
			}
			else if (FirstState == FirstLevel.NONE)
			{
				// Only between sections can a start tag open a new section. Settings and Formulars
				// also create the repositories their entries are added to.
				if (startName.Equals("Entities"))
				{
					FirstState = FirstLevel.PARSING_ENTITIES;
					MetadataContainer = new MetadataContainer();
				}
				else if (startName.Equals("Settings"))
				{
					FirstState = FirstLevel.PARSING_LAYOUTS;
					mTalrerenLayoutRepo = new TalrerenLayoutRepository();
				}
				else if (startName.Equals("Errors"))
				{
					FirstState = FirstLevel.PARSING_ERRORS;
				}
				else if (startName.Equals("Warnings"))
				{
					FirstState = FirstLevel.PARSING_WARNINGS;
				}
				else if (startName.Equals("Hash"))
				{
					FirstState = FirstLevel.PARSING_HASH;
				}
				else if (startName.Equals("SEntities"))
				{
					FirstState = FirstLevel.PARSING_SENTITIES;
				}
				else if (startName.Equals("ScheduledEntities"))
				{
					FirstState = FirstLevel.PARSING_SCHEDULED_ENTITIES;
				}
				else if (startName.Equals("ChartEntities"))
				{
					FirstState = FirstLevel.PARSING_CHART_ENTITIES;
				}
                else if (startName.Equals("PdfEntities"))
                {
                    FirstState = FirstLevel.PARSING_PDF_ENTITIES;
                }
                else if (startName.Equals("DynamicEntities"))
                {
                    FirstState = FirstLevel.PARSING_DYNAMIC_ENTITIES;
                }
				else if (startName.Equals("GeoEntities"))
				{
					FirstState = FirstLevel.PARSING_GeoEntities;
				}
                else if (startName.Equals("Portfolio"))
				{
					FirstState = FirstLevel.PARSING_PENTITIES;
				}
				else if (startName.Equals("CategoryPortfolio"))
				{
					FirstState = FirstLevel.PARSING_CPENTITIES;
				}
				else if (startName.Equals("Formulars"))
				{
					FirstState = FirstLevel.PARSING_FORMS;
					mTalrerenFormRepo = new MetaFormRepository();
				}
				else if (startName.Equals("Root"))
				{
					// Root keeps the state at NONE, so its direct children are read as section
					// starts.
					FirstState = FirstLevel.NONE;
				}
			}
    	}
    	
    	/// <summary>
    	/// The parser may report one element's text in several chunks. For example, chunks "ab"
    	/// then "cd" leave value as "abcd".
    	/// </summary>
    	public void OnCharacters (String value)
    	{
    		mBuffer.Append(value);
    		this.value = mBuffer.ToString();
    	}
    	
    	/// <summary>
    	/// Mirrors OnElementStart. Inner states are checked before outer closing tags, so each end
    	/// tag resets the level its start tag opened.
    	/// </summary>
    	public void OnElementEnd (String endName)
    	{
			if (FirstState == FirstLevel.NONE)
			{
				if (endName.Equals("Root"))
				{
                    Log.Talreren(this, "Parse ended");
                }
			}
    		if (FirstState == FirstLevel.PARSING_ENTITIES)
    		{
				if (SecondState == SecondLevel.PARSING_ENTITY)
				{
					if (ThirdState == ThirdLevel.PARSING_DEF) {
						if (FourthState == FourthLevel.PARSING_ENUMERATIONS)
						{
							if(endName.Equals("Enumeration")) {
								// For example, an Enumeration element with id "1" and text "Open"
								// calls AddEnumeration("1", "Open") on the field that is still
								// open.
								m_CurrentMetaField.AddEnumeration(m_EnumId, value);
							} else if(endName.Equals("Enumerations")) {
								FourthState = FourthLevel.NONE;
							}
						} else if (FourthState == FourthLevel.NONE)
						{
							if (endName.Equals("IDef") || endName.Equals("Field")) {
								m_CurrentMetaField = null;
							}
						}
                    }
					// Def and Entity end tags are tested whatever the deeper states are. Closing
					// Entity clears the current entity so the next Entity can start.
					if (endName.Equals("Def"))
					{
						ThirdState = ThirdLevel.NONE;
					}
					else if (endName.Equals("Entity"))
					{
						SecondState = SecondLevel.NONE;
						m_CurrentMetaEntity = null;
					}
				}
				if (endName.Equals("Entities"))
				{
					FirstState = FirstLevel.NONE;
				}
    		}
    		else if (FirstState == FirstLevel.PARSING_LAYOUTS)
    		{
				if (SecondState == SecondLevel.PARSING_LAYOUT)
				{
					if (ThirdState == ThirdLevel.PARSING_FIELDS)
					{
						if (endName.Equals("F"))
						{
							// The text of each F element becomes a field layout of type "F". The
							// text of each L element below becomes a label layout of type "L".
							// Both are kept in document order.
							var field = new MetaFieldLayout { FieldName = this.value, Type = "F" };
							m_CurrentLayout.FieldLayouts.Add(field);
						}
					}
					else if (ThirdState == ThirdLevel.PARSING_LABELS)
					{
						if (endName.Equals("L"))
						{
							var label = new MetaFieldLayout { FieldName = this.value, Type = "L" };
							m_CurrentLayout.LabelLayouts.Add(label);
						}
					}
					if(endName.Equals("Labels"))
					{
						ThirdState = ThirdLevel.NONE;
					}
					else if(endName.Equals("Fields"))
					{
						ThirdState = ThirdLevel.NONE;
					}
					else if(endName.Equals("EntitySettings"))
					{
						SecondState = SecondLevel.NONE;
						// Clearing the layout and the depth-two state lets the next EntitySettings
						// open a new layout.
						m_CurrentLayout = null;
					}
				}
				if (endName.Equals("Settings"))
				{
					FirstState = FirstLevel.NONE;
				}
    		}
    		else if (this.FirstState == FirstLevel.PARSING_ERRORS)
    		{
				if(endName.Equals("Error")) {
					// Each Error and Warning adds its element text. An empty element adds an empty
					// text.
					this.Errors.Add(this.value);
				} else if(endName.Equals("Errors")) {
					FirstState = FirstLevel.NONE;
    		}
    		}
    		else if (this.FirstState == FirstLevel.PARSING_WARNINGS)
    		{
				if(endName.Equals("Warning")) {
					this.Warnings.Add(this.value);
				} else if(endName.Equals("Warnings")) {
					FirstState = FirstLevel.NONE;
    		}
    		}
		else if (this.FirstState == FirstLevel.PARSING_HASH)
		{
			if(endName.Equals("Hash"))
			{
				// The Hash text is kept in mHash, and the section closes on the same tag.
				this.mHash = this.value;
				FirstState = FirstLevel.NONE;
			}
		}
    		// Handled in any state, even between sections. Its text must parse as a whole number,
    		// and MetadataContainer must already exist.
    		if (endName.Equals("MaximumFavoriteCount"))
    		{
				this.MetadataContainer.MaximumFavoriteCount = int.Parse(this.value);
    		}
			if (this.FirstState == FirstLevel.PARSING_SENTITIES)
			{
				if (this.SecondState == SecondLevel.PARSING_SENTIE && endName.Equals("SEntity"))
				{
					// Only the state is reset here, since this section builds no object.
					this.mSEntity = null;
					SecondState = SecondLevel.NONE;
				}
				else if (SecondState == SecondLevel.NONE)
				{
					if (endName.Equals("SEntities"))
					{
						FirstState = FirstLevel.NONE;
					}
				}
			}
			else if (FirstState == FirstLevel.PARSING_GeoEntities)
			{
				if (SecondState == SecondLevel.PARSING_GeoEntity && endName.Equals("GeoEntity"))
				{
					// Closing GeoEntity drops the reference to its last split. The splits stay in
					// MetadataContainer.Splits.
					mSEntity = null;
					SecondState = SecondLevel.NONE;
				}
				else if (SecondState == SecondLevel.NONE)
				{
					if (endName.Equals("GeoEntities"))
					{
						FirstState = FirstLevel.NONE;
					}
				}
			}
			else if (this.FirstState == FirstLevel.PARSING_PENTITIES)
			{
				if (endName.Equals("PEntity"))
				{
					// These end handlers only drop the reference to the current object, which was
					// added to the container at its start tag.
					this.mPEntity = null;
				}
				else if (endName.Equals("Portfolio"))
				{
					FirstState = FirstLevel.NONE;
				}
			}
			else if (this.FirstState == FirstLevel.PARSING_CPENTITIES)
			{
				if (endName.Equals("CPEntity"))
				{
					this.mCPEntity = null;
				}
				else if (endName.Equals("CategoryPortfolio"))
				{
					FirstState = FirstLevel.NONE;
				}
			}
			else if (this.FirstState == FirstLevel.PARSING_SCHEDULED_ENTITIES)
			{
				if (endName.Equals("ScheduledEntity"))
				{
					this.mScheduledEntity = null;
				}
				else if (endName.Equals("ScheduledEntities"))
				{
					FirstState = FirstLevel.NONE;
				}
			}
			else if (this.FirstState == FirstLevel.PARSING_CHART_ENTITIES)
			{
				if (endName.Equals("ChartEntity"))
				{
					this.mChartEntity = null;
				}
				else if (endName.Equals("ChartEntities"))
				{
					FirstState = FirstLevel.NONE;
				}
			}
            else if (this.FirstState == FirstLevel.PARSING_PDF_ENTITIES)
            {
                if (endName.Equals("PdfEntity"))
                {
                    this.mPdfEntity = null;
                }
                else if (endName.Equals("PdfEntities"))
                {
                    FirstState = FirstLevel.NONE;
                }
            }
            else if (this.FirstState == FirstLevel.PARSING_DYNAMIC_ENTITIES)
            {
                if (endName.Equals("DynamicEntities"))
                {
                    FirstState = FirstLevel.NONE;
                }
            }
			else if (FirstState == FirstLevel.PARSING_FORMS)
			{
				if (SecondState == SecondLevel.PARSING_FORM)
				{
					if (ThirdState == ThirdLevel.PARSING_SPLITS)
					{
						if (FourthState == FourthLevel.PARSING_SPLIT && endName.Equals("Split")) 
						{
							// The Split text is added to the form's Splits list, and the state
							// returns to NONE so the next Split can open.
							this.mMetaForm.Splits.Add(value);
							FourthState = FourthLevel.NONE;
						}
						else if (endName.Equals("Splits"))
						{
							ThirdState = ThirdLevel.NONE;
						}
					}
					else if (ThirdState == ThirdLevel.PARSING_ITEM)
					{
						if (FourthState == FourthLevel.PARSING_CHOICES)
						{
							if (FifthState == FifthLevel.PARSING_CHOICE && endName.Equals("Choice"))
							{
								// The Choice text becomes its Value, and only then is the choice
								// added to the current cell.
								mChoice.Value = value;
								mMetaFormCell.Choices.Add(mChoice);
								FifthState = FifthLevel.NONE;
							}
							else if (endName.Equals("Choices"))
							{
								FourthState = FourthLevel.NONE;
							}
						}
						else if (FourthState == FourthLevel.PARSING_MAPPING)
						{
							// Each Mapping child sets one cell property from its text. If a child
							// repeats, the last one wins.
							if (endName.Equals("Field")) {
								mMetaFormCell.Field = value;
							}
							else if (endName.Equals("ForeignField")) {
								mMetaFormCell.ForeignField = value;
							}
							else if (endName.Equals("ForeignEntity")) {
								mMetaFormCell.ForeignEntity = value;
							}
							else if (endName.Equals("Mapping")) {
								FourthState = FourthLevel.NONE;
							}
						}
						// The Item end tag closes the cell whatever depth four holds. The next
						// Item then creates a new cell.
						if (endName.Equals("Item"))
						{
							ThirdState = ThirdLevel.NONE;
							mMetaFormCell = null;
						}
					}
					// The Formular end tag closes the form at any depth, and the next Formular
					// starts from depth three NONE only if its Item and Splits closed properly.
					if (endName.Equals("Formular"))
					{
						SecondState = SecondLevel.NONE;
						mMetaForm = null;
					}
				}

				if (endName.Equals("Formulars"))
				{
					FirstState = FirstLevel.NONE;
				}
			}
    	}
		
		/// <summary>
		/// Matching ignores case through ToUpper, and any type not listed falls back to TEXTBOX.
		/// For example, "Rating" gives RATING and "slider" gives TEXTBOX. Callers pass only
		/// non-null types.
		/// </summary>
		private MetaFormCell.FType GetFormCellType(string _Type)
		{
			switch (_Type.ToUpper ()) {
			case "TEXTBOX":
				return MetaFormCell.FType.TEXTBOX;
			case "DATE":
				return MetaFormCell.FType.DATE;
			case "BOOLEAN":
				return MetaFormCell.FType.BOOLEAN;
			case "PICKLIST":
				return MetaFormCell.FType.PICKLIST;
			case "RATING":
				return MetaFormCell.FType.RATING;
			case "FILE":
				return MetaFormCell.FType.FILE;
			case "FILENAME":
				return MetaFormCell.FType.FILENAME;
			case "FILESIZE":
				return MetaFormCell.FType.FILESIZE;
			case "FILEEXTENSION":
				return MetaFormCell.FType.FILEEXTENSION;
			case "FILECREATIONDATE":
				return MetaFormCell.FType.FILECREATIONDATE;
			case "FILEMODIFICATIONDATE":
				return MetaFormCell.FType.FILEMODIFICATIONDATE;
			case "SIGN":
				return MetaFormCell.FType.SIGN;
			case "IDENTITY":
				return MetaFormCell.FType.IDENTITY;
			}
			return MetaFormCell.FType.TEXTBOX;
		}
		
		/// <summary>
		/// Returns the MetaField.EType member name as a string and ignores case. For example,
		/// "Decimal", "int" and "num" all give "NUMBER", "bool" gives "BOOLEAN", and any other text
		/// gives "UNKNOWN".
		/// </summary>
		private string GetItemType(string _Type)
		{
			if (_Type.ToUpper() == "STRING") return MetaField.EType.STRING.ToString();
			if (_Type.ToUpper() == "DATE") return MetaField.EType.DATE.ToString();
			if (_Type.ToUpper() == "DATETIME") return MetaField.EType.DATETIME.ToString();
			if (_Type.ToUpper() == "NUM" || _Type.ToUpper() == "DECIMAL".ToUpper() || _Type.ToUpper() == "INT".ToUpper()) return MetaField.EType.NUMBER.ToString();
			if (_Type.ToUpper() == "URL") return MetaField.EType.URL.ToString();
			if (_Type.ToUpper() == "EMAIL") return MetaField.EType.EMAIL.ToString();
			if (_Type.ToUpper() == "PHONE") return MetaField.EType.PHONE.ToString();
			if (_Type.ToUpper() == "MOBILE") return MetaField.EType.MOBILE.ToString();
			if (_Type.ToUpper() == "FILE") return MetaField.EType.FILE.ToString();
			if (_Type.ToUpper() == "NOTE") return MetaField.EType.NOTE.ToString();
			if (_Type.ToUpper() == "ADDRESS") return MetaField.EType.ADDRESS.ToString();
			if (_Type.ToUpper() == "BOOL") return MetaField.EType.BOOLEAN.ToString();
			if (_Type.ToUpper() == "ENUM") return MetaField.EType.ENUM.ToString();
			if (_Type.ToUpper() == "IMAGE") return MetaField.EType.IMAGE.ToString();
			if (_Type.ToUpper() == "HTML") return MetaField.EType.HTML.ToString();
			return MetaField.EType.UNKNOWN.ToString();
		}
	}
}
