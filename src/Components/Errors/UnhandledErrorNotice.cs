/*
 * Renders an error alert and, after its first render, sends three queries through the dispatcher
 * at once: whether a relaunch is possible, where the log file is, and which file manager the
 * machine has. Each query falls back to a default when it fails or is cancelled. The answers go
 * into fields, and a second render adds the log paragraph with its reveal link, and the restart
 * button only when a relaunch was reported. Clicks send commands through the same dispatcher and
 * log failures as warnings instead of throwing. Disposing cancels pending queries.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Application.Queries;

using Jalronor.Sdk.Desktop.Files;
using Jalronor.Sdk.Desktop.Lifetime;
using Jalronor.Sdk.Desktop.Logs;
using Jalronor.Sdk.Desktop.Ui.Components.Files;
using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Primitives.Actions;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

namespace Jalronor.Sdk.Desktop.Ui.Components.Errors
{
    /// <summary>
    /// Shown when an error escaped every other part.
    /// </summary>
    /// <remarks>
    /// <para>
    /// <see cref="UnhandledErrorNotice"/> knows neither the window nor the host:
    /// it asks the core (<see cref="DesktopLogFile"/>,
    /// <see cref="FileManager"/>) for what it would say, and every answer is
    /// optional, so the error is shown even when the asking failed. The three
    /// actions are these and no other: reload the window, leave the application
    /// and start a new execution, and reveal the log on that machine in the way
    /// the machine reveals a file.
    /// </para>
    /// </remarks>
    public sealed partial class UnhandledErrorNotice : ComponentBase, IDisposable
    {
        /// <summary>
        /// The localized log sentence is split at this token so the path can sit in its own code
        /// element between the two halves.
        /// </summary>
        private const string PathPlaceholder = "{0}";

        /// <summary>
        /// Added with no value to every element rendered here, the attribute form that Blazor
        /// scoped CSS matches its rules against.
        /// </summary>
        private const string Scope = "b-gqpclf47aw";

        /// <summary>
        /// Its token goes to every query; Dispose cancels it so answers that arrive after the
        /// notice is gone are not rendered.
        /// </summary>
        private readonly CancellationTokenSource _gone = new();

        /// <summary>
        /// Text before and after the path; _after stays empty when the message has no placeholder.
        /// </summary>
        private string _before = string.Empty;
        private string _after = string.Empty;
        /// <summary>
        /// Stays null until the host names a log file, and while null the whole log paragraph and
        /// reveal link are left out.
        /// </summary>
        private string? _log;
        /// <summary>
        /// Starts from the neutral key, so the reveal link has a label even before the host
        /// answers or when it fails.
        /// </summary>
        private string _revealKey = DesktopFileSaving.RevealKeyOf(FileManager.Other);

        /// <summary>
        /// Set from the host's answer and gates the restart button; _restarting keeps repeated
        /// clicks from sending overlapping relaunch requests.
        /// </summary>
        private bool _restarts;
        private bool _restarting;
        /// <summary>
        /// Set once all three answers are in and exposed as data-asked.
        /// </summary>
        private bool _asked;


        [Inject]
        private IDispatcher Dispatcher { get; set; } = null!;

        [Inject]
        private NavigationManager Navigation { get; set; } = null!;

        [Inject]
        private IStringLocalizer<UnhandledErrorNotice> Text { get; set; } = null!;

        [Inject]
        private IStringLocalizer<DesktopFileSaving> Files { get; set; } = null!;

        [Inject]
        private ILogger<UnhandledErrorNotice> Log { get; set; } = null!;


        public void Dispose()
        {
            _gone.Cancel();
            _gone.Dispose();
        }

        protected override void OnInitialized()
        {
            // With a count of 2, "See {0} for details" gives ["See ", " for details"]; a message
            // without the placeholder gives a single element that holds the whole text.
            string[] split = Text["UnhandledErrorNotice_Log"].Value
                               .Split(PathPlaceholder, 2, StringSplitOptions.None);

            _before = split[0];
            // Matches only a two-element array with a non-null second element, so a one-element
            // split leaves _after empty.
            _after = split is [_, { } after] ? after : string.Empty;
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Queries run once, after the first render, so the alert appears without waiting on
            // the host.
            if (!firstRender)
            {
                return;
            }

            CancellationToken gone = _gone.Token;

            // All three tasks start before any await, so the total wait is that of the slowest
            // query, not the sum.
            Task<bool> restarting = AskAsync<bool>(new GetDesktopRelaunch(), false, gone);

            Task<DesktopLogFile?> log = AskAsync<DesktopLogFile?>(new GetDesktopLogFile(), null, gone);

            Task<FileManager> manager = AskAsync(new GetFileManager(), FileManager.Other, gone);

            // AskAsync returns the fallback on failure, so one missing answer does not stop the
            // others from being used.
            this._restarts = await restarting;

            this._log = (await log)?.Path;

            this._revealKey = DesktopFileSaving.RevealKeyOf(await manager);

            // After disposal, the fields may be set but no re-render is requested on the disposed
            // component.
            if (gone.IsCancellationRequested)
            {
                return;
            }

            this._asked = true;

            // Blazor does not re-render after OnAfterRenderAsync on its own, so the answers only
            // appear because of this call.
            StateHasChanged();
        }


        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "unhandled-error");
            builder.AddAttribute(2, "data-notice", "unhandled-error");
            // A null value makes Blazor omit the attribute, so data-asked is present only after
            // the answers arrived.
            builder.AddAttribute(3, "data-asked", _asked ? "true" : null);
            builder.AddAttribute(4, Scope);

            builder.OpenComponent<Alert>(5);
            builder.AddComponentParameter(6, "Kind", AlertKind.Error);
            builder.AddComponentParameter(7, "Title", Text["UnhandledErrorNotice_Title"].Value);
            builder.AddComponentParameter(8, "Text", Text["UnhandledErrorNotice_Text"].Value);
            builder.AddComponentParameter(9, "Wide", true);

            // Renders nothing until a log path is known.
            builder.AddAttribute(10, "ChildContent", (RenderFragment)(content =>
            {
                if (_log is not { } log)
                {
                    return;
                }

                content.OpenElement(11, "p");
                content.AddAttribute(12, "class", "unhandled-error-log");
                content.AddAttribute(13, "data-message", "UnhandledErrorNotice_Log");
                content.AddAttribute(14, Scope);
                content.AddContent(15, _before);
                content.OpenElement(16, "code");
                content.AddAttribute(17, "class", "unhandled-error-path");
                content.AddAttribute(18, "data-log-path");
                content.AddAttribute(19, Scope);
                content.AddContent(20, log);
                content.CloseElement();
                content.AddContent(21, _after);
                content.CloseElement();
                // Whitespace that separates the paragraph from the link.
                content.AddMarkupContent(22, "\n                ");

                content.OpenComponent<Link>(23);
                content.AddComponentParameter(24, "data-action", "reveal-log");
                content.AddComponentParameter(25, "data-message", _revealKey);
                // The label comes from the file-saving resources under the key chosen for the file
                // manager; until the host answers, the neutral key's label is used.
                content.AddComponentParameter(26, "Label", Files[_revealKey].Value);
                content.AddComponentParameter(27, "OnClick", EventCallback.Factory.Create(this, RevealTheLogAsync));
                content.CloseComponent();
            }));

            builder.AddAttribute(28, "Buttons", (RenderFragment)(buttons =>
            {
                // Restart appears only when the host reported a relaunch; reload is always
                // offered.
                if (_restarts)
                {
                    buttons.OpenComponent<Button>(29);
                    buttons.AddComponentParameter(30, "data-action", "restart");
                    buttons.AddComponentParameter(31, "Label", Text["UnhandledErrorNotice_Restart"].Value);
                    buttons.AddComponentParameter(32, "OnClick", EventCallback.Factory.Create(this, RestartAsync));
                    buttons.CloseComponent();
                }

                buttons.OpenComponent<Button>(33);
                buttons.AddComponentParameter(34, "data-action", "reload");
                buttons.AddComponentParameter(35, "Label", Text["UnhandledErrorNotice_Reload"].Value);
                buttons.AddComponentParameter(36, "Variant", ButtonVariant.Primary);
                buttons.AddComponentParameter(37, "OnClick", EventCallback.Factory.Create(this, Reload));
                // The notice takes the screen's place: the arrival's focus goes to this button,
                // inside the alert, not back to the routes behind it.
                buttons.AddComponentParameter(38, "data-arrival-focus", true);
                buttons.CloseComponent();
            }));

            builder.CloseComponent();
            builder.CloseElement();
        }


        #region the answers


        /// <summary>
        /// Cancellation by this component's own token returns the fallback silently. Any other
        /// exception, including a cancellation from elsewhere, is logged with the query type's name
        /// and also yields the fallback.
        /// </summary>
        private async Task<TAnswer> AskAsync<TAnswer>(IQuery<TAnswer> query, TAnswer otherwise, CancellationToken cancellationToken)
        {
            try
            {
                return await Dispatcher.QueryAsync(query, cancellationToken);
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
                return otherwise;
            }
            catch (Exception exception)
            {
                NotAnswered(Log, query.GetType().Name, exception);

                return otherwise;
            }
        }


        private void Reload()
        {
            // forceLoad makes a full page load of the base URI instead of client-side navigation,
            // so the app starts over.
            Navigation.NavigateTo(Navigation.BaseUri, forceLoad: true);
        }


        private async Task RestartAsync()
        {
            // The flag is set before the await and cleared in finally, so a click while a request
            // is pending returns at once and a later click works again after success or failure.
            if (_restarting)
            {
                return;
            }

            _restarting = true;

            try
            {
                // CancellationToken.None keeps the relaunch request from being cancelled when the
                // notice is disposed.
                await Dispatcher.SendAsync(new RequestDesktopRelaunch(), CancellationToken.None);
            }
            catch (Exception exception)
            {
                NotDone(Log, nameof(RequestDesktopRelaunch), exception);
            }
            finally
            {
                _restarting = false;
            }
        }


        private async Task RevealTheLogAsync()
        {
            // The link is only rendered with a log path, but the field is checked again and copied
            // to a local before the await.
            if (_log is not { } log)
            {
                return;
            }

            try
            {
                await Dispatcher.SendAsync(new RevealFileInSystem(log), CancellationToken.None);
            }
            catch (Exception exception)
            {
                NotDone(Log, nameof(RevealFileInSystem), exception);
            }
        }


        /// <summary>
        /// Source-generated logging methods; both take the exception so the cause appears in the
        /// warning.
        /// </summary>
        [LoggerMessage(Level = LogLevel.Warning,
                           Message = "The host did not answer {Query}; the notice of the error is shown without what it would have said.")]
        private static partial void NotAnswered(ILogger log, string query, Exception exception);


        [LoggerMessage(Level = LogLevel.Warning,
                           Message = "The host failed {Command}; the notice of the error stays as it is.")]
        private static partial void NotDone(ILogger log, string command, Exception exception);


        #endregion
    }
}
