/*
 * Collects up to nine digits on an on-screen phone keyboard and hands the result to a callback.
 * Each action has a Can… guard: digits can be added only while fewer than nine are entered,
 * backspace and clear need a non-empty entry, and Apply needs exactly zero or nine digits.
 */
using System;
using Plugin.Ixtano.App.Wpf.Base;

namespace Plugin.Ixtano.App.Wpf.Models;

internal class PhoneKeyboardModel : BaseModel
{
    #region Fields

    private const int PhoneNumberMaxSize = 9;
    private readonly Action<string> _onApply;
    private readonly Action _onGoToBack;
    private string _phone = string.Empty;

    #endregion

    #region Props

    public string Title { get; }

    public string Description { get; }

    public string Phone
    {
        get => _phone;
        set
        {
            if (_phone != value)
            {
                _phone = value;
                OnPropertyChanged(nameof(Phone));
            }
        }
    }

    #endregion

    #region Construct

    public PhoneKeyboardModel()
    {
    }

    /// <summary>
    /// The title, description and both callbacks are fixed here; the parameterless constructor
    /// leaves the callbacks null.
    /// </summary>
    public PhoneKeyboardModel(
        string title,
        string description,
        Action<string> onApply,
        Action onGoToBack)
    {
        Title = title;
        Description = description;
        _onApply = onApply;
        _onGoToBack = onGoToBack;
    }

    #endregion

    #region Actions

    public void AddNumber(object number)
    {
        // Does not check the length itself and relies on CanAddNumber to stop at nine digits.
        Phone += number.ToString();
    }

    public bool CanAddNumber()
    {
        return Phone.Length < PhoneNumberMaxSize;
    }

    public void DoBackspace()
    {
        // Requires a non-empty Phone, as CanDoBackspace ensures; on an empty string Remove would
        // get index -1 and throw.
        Phone = Phone.Remove(Phone.Length - 1, 1);
    }

    public bool CanDoBackspace()
    {
        return Phone.Length > 0;
    }

    public void ClearNumber()
    {
        Phone = string.Empty;
    }

    public bool CanClear()
    {
        return Phone.Length > 0;
    }

    public void Apply()
    {
        // An empty entry passes an empty string; nine digits such as 901234567 become
        // 998901234567.
        _onApply(Phone.Length == 0 ? string.Empty : $"998{_phone}");
    }

    public bool CanApply()
    {
        // A partial number, such as five digits, cannot be applied.
        return Phone.Length is PhoneNumberMaxSize or 0;
    }

    public void GoToBack()
    {
        _onGoToBack();
    }

    #endregion
}
