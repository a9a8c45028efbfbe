/*
 * Loads the saved language file for the fixed "da-dk" culture name; any exception is reported and
 * swallowed, so callers never see a failure.
 */
using Common.DependencyServices;
using Common.Models;
using Common.Utilities;
using FM.Service;
using FMApp.DependencyServices;
using System;
using Xamarin.Forms;

namespace FMApp.Common.Helpers
{
    internal class LanguageUtilities
    {
        public static void LoadLanguage()
        {
            try
            {
                string language = "da-dk";
                Language.TryLoadFromSavedLanguageFile(language);

            }
            catch (System.Exception e)
            {
                CalbedexUtil.ReportError(e);
            }
        }
    }
}
