const test = require('node:test');
const assert = require('node:assert');
const fs = require('node:fs');
const { JSDOM } = require('jsdom');

const html = fs.readFileSync(`${__dirname}/../src/web/index.html`, 'utf8');

// Loads the page with a chrome.webview that records what it posts and can send the form's messages.
function load() {
  const posted = [];
  const { window } = new JSDOM(html, {
    runScripts: 'dangerously',
    beforeParse(w) {
      w.chrome = { webview: Object.assign(new w.EventTarget(), { postMessage: m => posted.push(m) }) };
    },
  });
  const $ = id => window.document.getElementById(id);
  const fromForm = data => window.chrome.webview.dispatchEvent(new window.MessageEvent('message', { data }));
  return { window, posted, $, fromForm };
}

test('icon click shows the panel and posts its height', () => {
  const { posted, $ } = load();
  $('icon').click();
  assert.match(posted.join(), /^resize:\d+$/);
  assert.ok($('icon').hidden && !$('panel').hidden);
});

test('collapse button shows the icon and posts collapse', () => {
  const { posted, $ } = load();
  $('icon').click();
  $('collapse').click();
  assert.strictEqual(posted[1], 'collapse');
  assert.ok(!$('icon').hidden && $('panel').hidden);
});

test('close button posts quit', () => {
  const { posted, $ } = load();
  $('close').click();
  assert.deepStrictEqual(posted, ['quit']);
});

test('a press on the header posts startDrag, one on its buttons does not', () => {
  const { window, posted, $ } = load();
  const press = el => el.dispatchEvent(new window.MouseEvent('mousedown', { bubbles: true }));
  press($('close'));
  press(window.document.querySelector('h1'));
  assert.deepStrictEqual(posted, ['startDrag']);
});

test('toggle_expand posts the height, toggle_collapse shows the icon and posts nothing', () => {
  const { posted, $, fromForm } = load();
  fromForm('toggle_expand');
  assert.match(posted.join(), /^resize:\d+$/);
  fromForm('toggle_collapse');
  assert.strictEqual(posted.length, 1);
  assert.ok(!$('icon').hidden && $('panel').hidden);
});

test('the list shows each item with what to do', () => {
  const { $ } = load();
  const rows = [...$('loot').rows].map(r => r.cells[0].textContent + ': ' + r.cells[1].textContent);
  assert.strictEqual(rows.length, 13);
  assert.ok(rows.includes('Lemon: Keep') && rows.includes('Rubber Duck: Sell'));
});
