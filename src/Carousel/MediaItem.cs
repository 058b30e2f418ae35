/*
 * Bindable carousel entry. Setting Name, GroupName, ImagePath or IsDrawn stores the value and
 * raises PropertyChanged with a name taken from the string table. Id and SortOrder change
 * silently, so bound views won't refresh for them.
 */
using System.ComponentModel;
using App.Text;

namespace Carousel;

public class MediaItem : INotifyPropertyChanged
{
    private string _name = StringTable.StringAt4();
    public int Id { get; set; }
    public string Name { get => _name; set { _name = value; RaisePropertyChanged(StringTable.StringAt130()); } }

    private string _groupName = StringTable.StringAt4();
    public string GroupName { get => _groupName; set { _groupName = value; RaisePropertyChanged(StringTable.StringAt131()); } }

    private string _imagePath = StringTable.StringAt4();
    public string ImagePath { get => _imagePath; set { _imagePath = value; RaisePropertyChanged(StringTable.StringAt132()); } }

    private bool _isDrawn;
    public bool IsDrawn { get => _isDrawn; set { _isDrawn = value; RaisePropertyChanged(StringTable.StringAt133()); } }
    public int SortOrder { get; set; }

    public event PropertyChangedEventHandler? PropertyChanged;
    protected void RaisePropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}
