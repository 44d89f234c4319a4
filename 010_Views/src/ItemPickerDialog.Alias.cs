// The 010 views call the desktop's item picker (013 App.Controls.ItemPickerDialog) by its class name alone.
global using ItemPickerDialog = App.Controls.ItemPickerDialog;
