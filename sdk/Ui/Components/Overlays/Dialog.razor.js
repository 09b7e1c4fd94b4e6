// Focuses a dialog's [data-autofocus] element and, for a resizable dialog, reports the size the
// user leaves it at.
const observers = new WeakMap();

export function focus(dialog) {
    (dialog.querySelector('[data-autofocus] button, [data-autofocus]') ?? dialog).focus();
}

export function open(dialog, owner, sized) {
    focus(dialog);
    if (!sized) return;
    let timer = 0, first = true;
    const observer = new ResizeObserver(() => {
        // Only a size set on the dialog (the user's, or the one kept) is reported: the dialog's own
        // size, once a double-click forgets the kept one, is not.
        if (first || !dialog.style.width) { first = false; return; }
        clearTimeout(timer);
        timer = setTimeout(() => owner.invokeMethodAsync('KeepSizeAsync',
            Math.round(dialog.offsetWidth), Math.round(dialog.offsetHeight)), 300);
    });
    observer.observe(dialog);
    observers.set(dialog, observer);
}

export function close(dialog) {
    observers.get(dialog)?.disconnect();
    observers.delete(dialog);
}
