/*
 * A dialog that asks for one string, checks it with an optional ValidationRule on the TextBox
 * binding, and passes the result to HandleActionClick. Validation.Error notifications keep a
 * running error count, and the action button is enabled only while that count is zero. A click, or
 * Enter once the binding has been pushed, sends InputBoxString to the delegate. Several focus and
 * mouse handlers select the whole text, so typing replaces the current value.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace PlatinumTools.Controls;

public partial class GeneralInputDialog : INotifyPropertyChanged
{
    public GeneralInputDialog()
    {
        InitializeComponent();
        DataContext = this;
        // Selecting waits until Loaded so the box exists and can show its selection.
        Loaded += (_, _) => SelectInputField();
    }

    /// <summary>
    /// HandleAction invokes this without awaiting it, so the dialog returns at once and the
    /// returned task continues on its own.
    /// </summary>
    public delegate Task ProcessInput(string input);
    public ProcessInput? HandleActionClick { get; set; }

    private string _labelText = string.Empty;
    private string _actionText = string.Empty;
    private string _tip = string.Empty;
    private string _inputBoxString = string.Empty;

    public string LabelText
    {
        get => _labelText;
        set
        {
            _labelText = value;
            NotifyPropertyChanged(nameof(LabelText));
        }
    }

    public string ActionText
    {
        get => _actionText;
        set
        {
            _actionText = value;
            NotifyPropertyChanged(nameof(ActionText));
        }
    }

    public string Tip
    {
        get => _tip;
        set
        {
            _tip = value;
            NotifyPropertyChanged(nameof(Tip));
        }
    }

    public string InputBoxString
    {
        get => _inputBoxString;
        set
        {
            _inputBoxString = value;
            NotifyPropertyChanged(nameof(InputBoxString));
            // Each new value is fully selected so the user can overwrite it directly.
            SelectInputField();
        }
    }

    public void SelectInputField()
    {
        FocusOn(InputBox);
    }

    // Count the errors that occur so we can disable the action button
    private int _noOfErrorsOnScreen;
    /// <summary>
    /// Added raises the count and Removed lowers it. One failing rule gives 1 and disables the
    /// button, and fixing the text gives 0 and enables it again. Any other action throws.
    /// </summary>
    private void Validation_Error(object sender, ValidationErrorEventArgs e)
    {
        if (e == null) throw new Exception("Unexpected event args");
        switch (e.Action)
        {
            // Added
            case ValidationErrorEventAction.Added:
                _noOfErrorsOnScreen++;
                break;
            case ValidationErrorEventAction.Removed:
                _noOfErrorsOnScreen--;
                break;
            default:
                throw new Exception("Unknown action");
        }
        BtnAction.IsEnabled = _noOfErrorsOnScreen == 0;
    }

    /// <summary>
    /// Setting a rule swaps it onto the TextBox binding at once and re-checks the current text
    /// against it.
    /// </summary>
    public ValidationRule? Rule
    {
        get => _rule;
        set
        {
            _rule = value;
            UpdateValidationRule();
        }
    }

    /// <summary>
    /// Clearing before adding leaves this rule as the only one on the binding. Writing
    /// InputBoxString back and calling UpdateSource makes the new rule judge the current value
    /// right away, which updates the error count and the button.
    /// </summary>
    private void UpdateValidationRule()
    {
        var binding = BindingOperations.GetBinding(InputBox, TextBox.TextProperty);
        if (binding != null)
        {
            binding.ValidationRules.Clear();
            binding.ValidationRules.Add(Rule!);
        }
        InputBox.Text = InputBoxString;
        InputBox.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
    }

    ValidationRule? _rule;

    /// <summary>
    /// The count is checked again here even though the button is disabled while errors exist.
    /// </summary>
    private void BtnAction_OnClick(object sender, RoutedEventArgs e)
    {
        if (_noOfErrorsOnScreen == 0)
            HandleAction();
    }

    private void InputBox_KeyDown(object sender, KeyEventArgs e)
    {
        // The binding writes the typed text back only on lost focus, so Enter pushes it (and runs
        // the rule) first; otherwise the previous string would be sent.
        if (e.Key == Key.Enter)
            InputBox.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
        if (e.Key == Key.Enter && _noOfErrorsOnScreen == 0)
            HandleAction();
    }

    private void HandleAction()
    {
        HandleActionClick?.Invoke(InputBoxString);
    }

    /// <summary>
    /// The setter only stores the value and raises a notification; nothing in this class reads it.
    /// </summary>
    private bool _isBusy;

    public bool IsBusy
    {
        get => _isBusy;
        set
        {
            _isBusy = value;
            NotifyPropertyChanged(nameof(IsBusy));
        }
    }

    /// <summary>
    /// The four handlers below differ only in their event argument types. Each selects all text in
    /// the sender, and a sender that is not a TextBox becomes null, which FocusOn ignores.
    /// </summary>
    private void InputBox_FocusMouseEvent(object sender, MouseEventArgs e)
    {
        FocusOn(sender as TextBox);
    }

    private void InputBox_FocusKbChange(object sender, KeyboardFocusChangedEventArgs e)
    {
        FocusOn(sender as TextBox);
    }

    private void InputBox_FocusMouseButton(object sender, MouseButtonEventArgs e)
    {
        FocusOn(sender as TextBox);
    }

    private void InputBox_FocusRouted(object sender, RoutedEventArgs e)
    {
        FocusOn(sender as TextBox);
    }

    /// <summary>
    /// This only selects the text; it does not move keyboard focus.
    /// </summary>
    private static void FocusOn(TextBoxBase? box)
    {
        box?.SelectAll();
    }

    public event PropertyChangedEventHandler? PropertyChanged;
    private void NotifyPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
