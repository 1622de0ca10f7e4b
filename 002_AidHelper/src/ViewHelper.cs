using Android.App;
using Android.Content.Res;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace Aid.Helper
{
    public static class ViewHelper
    {
        /// <summary>
        /// Sets the "Visibility" value of a <see cref="View"/>.
        /// <para>Optimized version which eliminates NULL checks and variable declarations.</para>
        /// </summary>
        /// <param name="c"><see cref="View"/> to change visibility of.</param>
        /// <param name="d"><see cref="ViewStates"/> value to be set.</param>
        public static void SetViewVisibility(View? c, ViewStates? d)
        {
            // A null view or null state makes this a no-op rather than throwing.
            if (c is not { } || d is not { }) return;

            c.Visibility = d.Value;
        }
        /// <summary>
        /// Sets the "Visibility" value of a <see cref="View"/> inside of a <see cref="Activity"/>.
        /// <para>Optimized version which eliminates NULL checks and variable declarations.</para>
        /// </summary>
        /// <param name="c"><see cref="Activity"/> containing the <see cref="View"/> to change visibility of.</param>
        /// <param name="d"><see cref="View"/> ID to retrieve and change visibility of.</param>
        /// <param name="e"><see cref="ViewStates"/> value to be set.</param>
        public static void SetViewVisibility(Activity? c, int? d, ViewStates? e) =>
            SetViewVisibilityInternal(c, d, e);

        /// <summary>
        /// Sets the "Text" value of a <see cref="TextView"/>.
        /// </summary>
        /// <param name="c"><see cref="TextView"/> to change text of.</param>
        /// <param name="d"><see cref="string"/> text to be set.</param>
        public static void SetTextViewText(TextView? c, string? d)
        {
            // A null text is still applied, clearing the view; only a null view is skipped.
            if (c is not { }) return;

            c.Text = d;
        }
        /// <summary>
        /// Sets the "Text" value of a <see cref="TextView"/> inside of a <see cref="View"/>.
        /// <para><c>ResourceID</c> version.</para>
        /// </summary>
        /// <param name="c"><see cref="View"/> containing the <see cref="TextView"/> to change text of.</param>
        /// <param name="d"><see cref="View"/> ID to retrieve and change text of.</param>
        /// <param name="e"><see cref="string"/> text to be set.</param>
        public static void SetTextViewText(this View? c, int? d, string? e)
        {
            // If the host is null or no TextView has this ID, nothing is set.
            if (d is not { }) return;

            if (c?.FindViewById<TextView>(d.Value) is { } tvC) tvC.Text = e;
        }
        /// <summary>
        /// Sets the "Text" value of a <see cref="TextView"/>.
        /// <para><c>ResourceID</c> version.</para>
        /// </summary>
        /// <param name="c"><see cref="TextView"/> to change text of.</param>
        /// <param name="d"><c>ResourceID</c> of the <see cref="string"/> to be set.</param>
        public static void SetTextViewText(TextView? c, int? d)
        {
            if (c is not { } || d is not { }) return;

            // The value is taken as a string resource ID, not as text to display.
            c.SetText(d.Value);
        }
        /// <summary>
        /// Sets the "Text" value of a <see cref="TextView"/> inside of a <see cref="View"/>.
        /// <para>Double <c>ResourceID</c> version.</para>
        /// </summary>
        /// <param name="c"><see cref="View"/> containing the <see cref="TextView"/> to change text of.</param>
        /// <param name="d"><see cref="View"/> ID to retrieve and change text of.</param>
        /// <param name="e"><c>ResourceID</c> of the <see cref="string"/> to be set.</param>
        public static void SetTextViewText(View? c, int? d, int? e)
        {
            if (d is not { }) return;

            // Delegates to the resource overload, which skips a missing view or a null resource
            // ID.
            SetTextViewText(c?.FindViewById<TextView>(d.Value), e);
        }
        /// <summary>
        /// Sets the "Text" value of a <see cref="TextView"/> inside of a <see cref="Activity"/>.
        /// </summary>
        /// <param name="c"><see cref="Activity"/> containing the <see cref="TextView"/> to change text of.</param>
        /// <param name="d"><see cref="View"/> ID to retrieve and change text of.</param>
        /// <param name="e"><see cref="string"/> text to be set.</param>
        public static void SetTextViewText(Activity? c, int? d, string? e)
        {
            if (d is not { }) return;

            // The lookup happens in the activity's current content view, so this does nothing
            // before a layout is set.
            SetTextViewText(c?.FindViewById<TextView>(d.Value), e);
        }
        /// <summary>
        /// Sets the "TextColor" value of a <see cref="TextView"/>.
        /// </summary>
        /// <param name="c"><see cref="TextView"/> to change text color of.</param>
        /// <param name="d"><see cref="ColorStateList"/> to be set.</param>
        public static void SetTextViewTextColor(TextView? c, ColorStateList? d)
        {
            // A null colour list is skipped rather than passed on, so the existing colour remains.
            if (d is not { } || c is not { }) return;

            c.SetTextColor(d);
        }
        /// <summary>
        /// Toggles the <c>Enabled</c> state of a <see cref="View"/>.
        /// </summary>
        /// <param name="c"><see cref="View"/> to change the <c>Enabled</c> state of.</param>
        /// <param name="d"><see cref="bool"/> state to be set.</param>
        public static void SetViewEnabled(View? c, bool d)
        {
            if (c is not { }) return;

            c.Enabled = d;
        }
        /// <summary>
        /// Toggles the <c>Enabled</c> state of an <see cref="IMenuItem"/>.
        /// </summary>
        /// <param name="c"><see cref="IMenuItem"/> to change the <c>Enabled</c> state of.</param>
        /// <param name="d"><see cref="bool"/> state to be set.</param>
        public static void SetEnabled(IMenuItem? c, bool d)
        {
            if (c is not { }) return;

            // Menu items expose enablement through a method, not a property, hence the separate
            // overload.
            c.SetEnabled(d);
        }
        /// <summary>
        /// Toggles the <c>Checked</c> state of an <see cref="ICheckable"/>.
        /// </summary>
        /// <param name="c"><see cref="ICheckable"/> to change the <c>Checked</c> state of.</param>
        /// <param name="d"><see cref="bool"/> state to be set.</param>
        public static void SetChecked(ICheckable? c, bool d)
        {
            if (c is not { }) return;

            c.Checked = d;
        }
        /// <summary>
        /// Toggles the <c>Checked</c> state of an <see cref="ICheckable"/>.
        /// </summary>
        /// <param name="c"><see cref="ICheckable"/> to change the <c>Checked</c> state of.</param>
        public static void ToggleChecked(ICheckable? c)
        {
            if (c is not { }) return;

            // Flips whatever the current state is, so calling this twice restores the starting
            // state.
            c.Toggle();
        }

        /// <summary>
        /// Sets the "Visibility" value of a <see cref="View"/> inside of another
        /// <see cref="Activity"/> or <see cref="AlertDialog"/>.
        /// <para><c>ResourceID</c> version.</para>
        /// <para>Internal use only.</para>
        /// </summary>
        /// <param name="c"><see cref="Activity"/> containing the <see cref="View"/> to change visibility of.</param>
        /// <param name="d"><see cref="View"/> ID to retrieve and change visibility of.</param>
        /// <param name="e"><see cref="ViewStates"/> value to be set.</param>
        static void SetViewVisibilityInternal(object? c, int? d, ViewStates? e)
        {
            // Only View, Activity and AlertDialog hosts are handled; any other object is silently
            // ignored.
            if (c is not { } || d is not { }) return;

            // View is tested first, so a host that matches several types is searched as a View.
            if (c is View cView)
                SetViewVisibility(cView.FindViewById(d.Value), e);
            else
            if (c is Activity cActivity)
                SetViewVisibility(cActivity.FindViewById(d.Value), e);
            else
            if (c is AlertDialog cDialog)
                SetViewVisibility(cDialog.FindViewById(d.Value), e);
        }
    }
}
