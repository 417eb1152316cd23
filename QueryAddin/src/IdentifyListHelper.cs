/*
 * Provides First, Previous, Next and Last navigation over identify results as an ICommand, with
 * the parameter string naming the step. Initialize stores the bound results collection, flattens
 * it (in tree mode, depth-first, keeping only records with a Feature), and subscribes so the flat
 * list is rebuilt whenever the collection changes. Execute moves by setting IsSelected but does
 * not store the new index; _iIndex changes only through ItemSelected and collection changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;

namespace QueryAddin
{
  internal class IdentifyListHelper : ICommand
  {
    private ObservableCollection<IdentifyResult> _Results;
    private List<IdentifyResult> _ResultList;
    private bool _bTree;
    /// <summary>
    /// -1 means there is no current item.
    /// </summary>
    private int _iIndex = -1;

    public bool CanExecute(object parameter)
    {
      // Navigation needs at least two items; any unknown parameter disables the command.
      if (_ResultList.Count < 2)
        return false;

      string sParam = parameter as string;
      switch (sParam)
      {
        case "First":
        case "Previous":
          return (_iIndex > 0);
        case "Next":
        case "Last":
          return (_iIndex < _ResultList.Count - 1);
      }
      return false;
    }

    public event EventHandler CanExecuteChanged;

    public void Execute(object parameter)
    {
      int iNewIndex = _iIndex;
      // Clears the current item's selection before moving.
      if (iNewIndex > -1)
        _ResultList[iNewIndex].IsSelected = false;

      string sParam = parameter as string;
      switch (sParam)
      {
        case "First":
          iNewIndex = 0;
          break;
        case "Previous":
          if (iNewIndex > 0)
            iNewIndex--;
          break;
        case "Next":
          if (iNewIndex < _ResultList.Count - 1)
            iNewIndex++;
          break;
        case "Last":
          iNewIndex = _ResultList.Count - 1;
          break;
      }

      // For example, with _iIndex at -1, "Next" selects item 0.
      _ResultList[iNewIndex].IsSelected = true;
    }

    public void Initialize(ObservableCollection<IdentifyResult> ResultsList, bool bTree)
    {
      _Results = ResultsList;
      _bTree = bTree;
      GenerateList();
      if (_Results != null)
        _Results.CollectionChanged += CollectionChanged;
    }

    public void ItemSelected(IdentifyResult id)
    {
      // IndexOf gives -1 for records not in the flat list, such as tree headers, which disables
      // First and Previous.
      _iIndex = _ResultList.IndexOf(id);
      RaiseCanExecuteChanged();
    }

    private void CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      GenerateList();

      // After any change, the index resets to the first item when there are two or more items.
      if (_ResultList.Count < 2)
        _iIndex = -1;
      else
        _iIndex = 0;
      RaiseCanExecuteChanged();
    }

    private void RaiseCanExecuteChanged()
    {
      if (CanExecuteChanged == null)
        return;

      CanExecuteChanged(this, new EventArgs());
    }

    private void GenerateList()
    {
      _ResultList = new List<IdentifyResult>();
      if (_Results == null)
        return;

      foreach (IdentifyResult id in _Results)
      {
        if (_bTree)
          ProcessTreeItem(id);
        else
          _ResultList.Add(id);
      }
    }

    private void ProcessTreeItem(IdentifyResult id)
    {
      // Header records have no Feature, so they are skipped, but their children are still walked.
      if (id.Feature != null)
        _ResultList.Add(id);

      if (id.RelatedRecords == null)
        return;

      foreach (IdentifyResult result in id.RelatedRecords)
        ProcessTreeItem(result);
    }
  }
}
