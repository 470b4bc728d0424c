/*
 * Chooses the DataTemplate for an IntentMessage by its Type, looking up one of three StringTable
 * resource keys on the container. The result is null for an item that is not an IntentMessage, an
 * unlisted Type value, a container that is not a FrameworkElement, or a key FindResource cannot
 * find, because exceptions are swallowed.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace App
{
    public sealed class MessageTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            try
            {
                IntentMessage message = item as IntentMessage;
                if (message == null)
                {
                    return null;
                }
                FrameworkElement element = container as FrameworkElement;
                switch (message.Type)
                {
                    case TemplateSource.Predefined:
                        return element.FindResource(StringTable.dpy(2051076053)) as DataTemplate;
                    case TemplateSource.Customer:
                        return element.FindResource(StringTable.dpy(2051076012)) as DataTemplate;
                    case TemplateSource.AIHelper:
                        return element.FindResource(StringTable.dpy(2051075973)) as DataTemplate;
                }
            }
            catch (Exception)
            {
            }
            return null;
        }
    }
}
