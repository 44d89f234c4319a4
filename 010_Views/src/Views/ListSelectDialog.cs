using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;

namespace Views;

internal sealed class ListSelectDialog:DialogWindowBase,IComponentConnector
{
	private Func<Task<Tuple<IEnumerable,Exception>>> itemsLoader;

	private Action closingCallback;

	private object selectedItem;

	private int selectedIndex;

	private string memberPath=string.Empty;

	private IEnumerable allItems;

	internal Grid ContentGrid;

	internal ValidatedTextBox FilterBox;

	internal CheckableListBox ItemList;

	internal dje_zRD8QET2WV6XSWKK6APP9ZTZ2TBSA_ejd MessageText;

	internal ErrorPanel2 ErrorView;

	internal Button OkButton;

	internal Button CancelButton;

	private bool contentLoaded;

	public ListSelectDialog()
	{InitializeComponent();}

	private void SetItemsLoader(Func<Task<Tuple<IEnumerable,Exception>>> loader)
	{itemsLoader=loader;}

	public Func<Task<Tuple<IEnumerable,Exception>>> GetItemsLoader()
	{return itemsLoader;}

	private void SetClosingCallback(Action callback)
	{closingCallback=callback;}

	public Action GetClosingCallback()
	{return closingCallback;}

	public object GetSelectedItem()
	{return selectedItem;}

	public void SetSelectedItem(object item)
	{selectedItem=item;}

	public int GetSelectedIndex()
	{return selectedIndex;}

	public void SetSelectedIndex(int index)
	{selectedIndex=index;}

	public string GetMemberPath()
	{return memberPath;}

	public void SetMemberPath(string path)
	{memberPath=path;}

	protected override void OnInitialized(EventArgs e)
	{base.OnInitialized(e);base.SizeToContent=System.Windows.SizeToContent.Manual;base.ResizeMode=System.Windows.ResizeMode.CanResizeWithGrip;}

	protected override void OnClosing(CancelEventArgs e)
	{GetClosingCallback()?.Invoke();base.OnClosing(e);}

	private async void dje_z6PHPTE8FC3ETRDA_ejd(object sender,RoutedEventArgs e)
	{IEnumerable items=await LoadItemsAsync();allItems=items;FilterBox.Focus();RefreshItems();if(ItemList.SelectedItem!=null)
	{WpfUtil.FocusListBoxItem(ItemList,ItemList.SelectedItem);}}

	private async Task<IEnumerable> LoadItemsAsync()
	{WpfUtil.SetVisibility(true,MessageText);WpfUtil.SetVisibility(false,ContentGrid,ErrorView);Tuple<IEnumerable,Exception> result=await (GetItemsLoader()?.Invoke());WpfUtil.SetVisibility(false,MessageText);if(result.Item2==null)
	{WpfUtil.SetVisibility(true,ContentGrid);return result.Item1;}
	WpfUtil.SetVisibility(true,ErrorView);ErrorView.akvr(result.Item2,null,string.Empty);return null;}

	private void RefreshItems()
	{if(allItems!=null)
	{ItemList.ItemsSource=FilterItems(allItems,FilterBox.Text);if(GetSelectedItem()!=null)
	{ItemList.SelectedItem=GetSelectedItem();}

	else if(GetSelectedIndex()!=-1)
	{ItemList.SelectedIndex=GetSelectedIndex();}
	}

	UpdateOkButton();}

	private IEnumerable FilterItems(IEnumerable items,string filterText)
	{if(string.IsNullOrEmpty(FilterBox.Text))
	{return items;}

	ArrayList arrayList=new ArrayList();foreach(object item in items)
	{if(item==null)
	{continue;}

	if(!string.IsNullOrEmpty(GetMemberPath()))
	{object propertyValue=ReflectionUtil.GetPropertyValue(item,GetMemberPath());if(propertyValue!=null&&StringUtil.StringContainsCaseInsensitive(propertyValue.ToString(),filterText))
	{arrayList.Add(item);}
	}
	else if(StringUtil.StringContainsCaseInsensitive(item.ToString(),filterText))
	{arrayList.Add(item);}
	}
	return arrayList;}

	private void dje_zHQAHK2UXNF55U4Z_ejd(object sender,TextChangedEventArgs e)
	{RefreshItems();}

	private void dje_zRBD9XLCSRD6H9SB4E9TR3_ejd(object sender,ObjectEventArgs e)
	{AcceptSelection();}

	private void dje_zNRQPKWJMPD4K6TUFDAHNW_ejd(object sender,SelectionChangedEventArgs e)
	{UpdateOkButton();}

	private void OkButton_Click(object sender,RoutedEventArgs e)
	{AcceptSelection();}

	private void UpdateOkButton()
	{WpfUtil.EnableControls(ItemList.SelectedItem!=null,OkButton);}

	private void AcceptSelection()
	{if(ItemList.SelectedItem!=null)
	{SetSelectedItem(ItemList.SelectedItem);SetSelectedIndex(ItemList.SelectedIndex);base.DialogResult=true;}
	}

	private void ApplyMemberPath(string path)
	{SetMemberPath(path);ItemList.Configure(false,path,null,null,null,null);}

	private void SetMessage(string message)
	{MessageText.Text=message;}

	public static bool ShowPicker(Func<Task<Tuple<IEnumerable,Exception>>> loader,Action onClosing,ref object selection,string displayMemberPath,string title,string message,Window owner)
	{ListSelectDialog newDialog=new ListSelectDialog();newDialog.SetItemsLoader(loader);newDialog.SetClosingCallback(onClosing);newDialog.SetSelectedItem(selection);newDialog.Title=((!string.IsNullOrEmpty(title))?title:AppUtil.GetApplicationProductName((Assembly)null));ListSelectDialog dialog=newDialog;if(owner!=null)
	{dialog.Owner=owner;}
	if(!string.IsNullOrEmpty(displayMemberPath))
	{dialog.ApplyMemberPath(displayMemberPath);}
	if(!string.IsNullOrEmpty(message))
	{dialog.SetMessage(message);}
	bool accepted=dialog.ShowDialog().Value;if(accepted)
	{selection=dialog.GetSelectedItem();}
	return accepted;}

	[DebuggerNonUserCode]
	[GeneratedCode("PresentationBuildTasks","10.0.14.0")]
	public void InitializeComponent()
	{if(contentLoaded)
	{return;}

	contentLoaded=true;Uri resourceLocator=new Uri(ResourceStrings.ResolveString(548529089),UriKind.Relative);Application.LoadComponent(this,resourceLocator);}

	[DebuggerNonUserCode]
	[GeneratedCode("PresentationBuildTasks","10.0.14.0")]
	internal Delegate CreateHandler(Type delegateType,string handler)
	{return Delegate.CreateDelegate(delegateType,this,handler);}

	[DebuggerNonUserCode]
	[GeneratedCode("PresentationBuildTasks","10.0.14.0")]
	[EditorBrowsable(EditorBrowsableState.Never)]
	void IComponentConnector.Connect(int connectionId,object target)
	{switch(connectionId)
	{case 1:
	ContentGrid=(Grid)target;break;case 2:
	FilterBox=(ValidatedTextBox)target;break;case 3:
	ItemList=(CheckableListBox)target;break;case 4:
	MessageText=(dje_zRD8QET2WV6XSWKK6APP9ZTZ2TBSA_ejd)target;break;case 5:
	ErrorView=(ErrorPanel2)target;break;case 6:
	OkButton=(Button)target;OkButton.Click+=OkButton_Click;break;case 7:
	CancelButton=(Button)target;break;default:
	contentLoaded=true;break;}}
}
