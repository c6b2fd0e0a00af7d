/*
 * Holds the page's filter text, workspace edit input, selected settings tab and provider lists,
 * plus static helpers that turn byte counts and timestamps into display text.
 */
using Blazorise;
using Blazorise.DataGrid;
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Volo.AIManagement.WorkspaceDataSources;
using Volo.AIManagement.Workspaces;
using Volo.Abp.BlazoriseUI.Components;
using Volo.Abp.BlazoriseUI;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Options;
using Microsoft.JSInterop;
using System.Globalization;

namespace Volo.AIManagement.Blazor.Pages.AIManagement.WorkspaceDataSources
{
    public partial class WorkspaceDataSources : AIManagementComponentBase
    {
        [Inject] private IOptions<WorkspaceDataSourceOptions> OptionsAccessor { get; set; } = null!;

        private string Filter = string.Empty;

        private WorkspaceUpdateInput WorkspaceUpdateInput = new();

        private string SettingsModalTab = "Basics";

        private List<WorkspaceProviderDto> ProviderList = new();

        private List<EmbedderProviderDto> EmbedderProviderList = new();

        private List<VectorStoreProviderDto> VectorStoreProvidersList = new();

        protected static string FormatFileSize(long bytes)
        {
            // Zero is handled separately because Math.Log(0) is negative infinity, which would not
            // give a usable unit index.
            if (bytes == 0)
            {
                return "0 Bytes";
            }

            var sizes = new[] {"Bytes", "KB", "MB", "GB"};
            // The unit index is the base-1024 logarithm rounded down, so 1536 bytes gives i = 1
            // (KB).
            var i = (int) Math.Floor(Math.Log(bytes)/Math.Log(1024));
            // Scaling by 100, rounding and dividing keeps two decimals, so 1536 / 1024 = 1.5 gives
            // "1.5 KB".
            var size = Math.Round(bytes/Math.Pow(1024, i)*100)/100;
            return string.Format(CultureInfo.InvariantCulture, "{0:0.##} {1}", size, sizes[i]);
        }

        /// <summary>
        /// DateTime.ToLocalTime treats values of unspecified kind as UTC; "g" is the culture's
        /// short date and short time pattern.
        /// </summary>
        protected static string FormatDateTime(DateTime dateTime)
            => dateTime.ToLocalTime().ToString("g", CultureInfo.CurrentCulture);

        protected static string FormatDateTime(DateTime? dateTime)
        {
            if (dateTime == null)
                return string.Empty;
            return FormatDateTime(dateTime.Value);
        }
    }
}
