/*
 * Holds a dataset together with the warnings and errors found for it. Both lists start empty and
 * can be replaced through the setters.
 */
using System.Collections.Generic;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.FSContracts;

internal sealed class ValidationResults 
{

    #region Fields

    private Dataset _dataset;
    private List<Warning> _warnings = new List<Warning>();
    private List<Error> _errors = new List<Error>();

    #endregion

    #region Constructors

    public ValidationResults()
    {
        
    }
    #endregion

    #region Properties

    public Dataset GetDataset()
    {
        return _dataset;
    }

    public void SetDataset(Dataset value)
    {
        _dataset = value;
    }

    public List<Warning> GetWarnings()
    {
        return _warnings;
    }

    public void SetWarnings(List<Warning> value)
    {
        _warnings = value;
    }

    public List<Error> GetErrors()
    {
        return _errors;
    }

    public void SetErrors(List<Error> value)
    {
        _errors = value;
    }

    public bool HasErrors()
    {
        // A null and an empty error list both count as no errors, so HasErrors returns false after
        // SetErrors(null). Warnings are never considered.
        if ( CollectionUtil.IsListNullOrEmpty(GetErrors()) )
        {
            return false;
        }
        return true;
    }
    #endregion
}
