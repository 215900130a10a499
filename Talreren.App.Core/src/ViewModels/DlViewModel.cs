/*
 * Exposes a document's file name, a readable size and its disabled state for display, and every
 * member tolerates a missing document.
 */
using Talreren.App.Core.Model;
using System;

namespace Talreren.App.Core.ViewModels
{
    public class DlViewModel : TalrerenViewModelBase
    {
        private readonly EntityDocument document;

        public DlViewModel(EntityDocument document)
        {
            this.document = document;
        }

        public string DlFilename => document?.FileName;

        public string DlSize
        {
            get
            {
                if (document == null)
                    return null;

                // Megabytes are used only above exactly 1,048,576 bytes. For example, 1,572,864
                // gives "1.5 Mo", 1,048,576 gives "1024 Ko" and 2,048 gives "2 Ko".
                if (document.FileSize > 1024 * 1024)
                    return Math.Round(document.FileSize / (1024d * 1024d), 2) + " Mo";
                else
                    return Math.Round(document.FileSize / 1024d, 2) + " Ko";

            }
        }

        /// <summary>
        /// False without a document, as the other members give null.
        /// </summary>
        public bool IsDlDisabled => document?.IsDisabled ?? false;
    }
}
